/*
 * Claims a fixed list of machine-wide named mutexes and keeps only the ones this object created,
 * so each of those names stays held until released. Lock sends every name through AddMutex, which
 * either stores a newly created mutex or drops its handle to one that already exists. Unlock
 * releases and closes every stored mutex and empties the list, and Dispose calls Unlock, so a
 * using block frees everything.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DalteVik.Helper
{
    public class EagleMutex : IDisposable
    {
        /// <summary>
        /// Holds only mutexes this instance created and owns; Dispose sets it to null, after which
        /// Lock would throw.
        /// </summary>
        private List<Mutex> mutexList;

        public EagleMutex()
        {
            mutexList = new List<Mutex>();
        }

        /// <summary>
        /// Lock never waits: a name that another process already holds is skipped and left with
        /// that holder.
        /// </summary>
        public void Lock()
        {
            AddMutex("M3E4W Component ");
            AddMutex("M3E4W Archive Ma");
            AddMutex("M3E4W Rental Net");
            AddMutex("M3E4W HTML Help ");
            AddMutex("M3E4W Device Con");
            AddMutex("M3E4W File Copie");
            AddMutex("M3E4W Handheld I");
            AddMutex("M3E4W Miscellane");
            AddMutex("M3E4W Pharmacy L");
            AddMutex("M3E4W Delivery M");
            AddMutex("M3E4W Document S");
            AddMutex("M3E4W Simulator ");
            AddMutex("M3E4W Import Int");
            AddMutex("M3E4W Integrator");
            AddMutex("M3E4W Maki Inter");
            AddMutex("M3E4W Savant Int");
            AddMutex("M3E4W Thin Clien");
            AddMutex("M3E4W U/SQL Lice");
            AddMutex("M3E4W Views Impo");
            AddMutex("M3E4W Views Mana");
            AddMutex("M3E4W Accounts P");
            AddMutex("M3E4W Business A");
            AddMutex("M3E4W Catalog");
            AddMutex("M3E4W Settings U");
            AddMutex("M3E4W Desktop Li");
            AddMutex("M3E4W Eagle Brow");
            AddMutex("M3E4W Get Offlin");
            AddMutex("M3E4W General Le");
            AddMutex("M3E4W Inventory ");
            AddMutex("M3E4W Listener H");
            AddMutex("M3E4W TCP/IP Lis");
            AddMutex("M3E4W Customer M");
            AddMutex("M3E4W Build Rent");
            AddMutex("M3E4W Vendor Mai");
            AddMutex("M3E4W Network Ac");
            AddMutex("M3E4W Network Co");
            AddMutex("M3E4W Offline Ut");
            AddMutex("M3E4W PartSmart ");
            AddMutex("M3E4W Purchase &");
            AddMutex("M3E4W Point-of-S");
            AddMutex("M3E4W Print Labe");
            AddMutex("M3E4W QuickFind");
            AddMutex("M3E4W Received O");
            AddMutex("M3E4W Scheduler");
            AddMutex("M3E4W Signon");
            AddMutex("M3E4W TruServ Co");
            AddMutex("M3E4W Upload to ");
            AddMutex("M3E4W Upload Off");
            AddMutex("M3E4W Zebra QL32");
        }

        private void AddMutex(string mutexName)
        {
            bool first = false;
            Mutex mutex = null;

            //Open mutex
            try
            {
                // Initial ownership is granted only when the name did not exist yet; any exception
                // from the constructor, such as access being denied, leaves mutex null, so the
                // name is silently skipped.
                mutex = new Mutex(true, mutexName, out first);
            }
            catch (Exception)
            {
            }
            if (mutex != null)
            {
                if (first)
                {
                    mutexList.Add(mutex);
                    return;
                }
                else
                {
                    //Release mutex
                    try
                    {
                        // An existing mutex was opened without ownership, so this call normally
                        // throws ApplicationException, which is caught; Close then drops only this
                        // handle and leaves the other holder alone.
                        mutex.ReleaseMutex();
                    }
                    catch (ApplicationException)
                    {
                        //Not the owner, ignore
                    }
                    mutex.Close();
                    return;
                }
            }
        }

        public void Unlock()
        {
            // Ownership belongs to the thread that called Lock, so when Unlock runs on a different
            // thread each release fails, and the handles are only closed.
            foreach (Mutex mutex in mutexList)
            {
                //Release mutex
                try
                {
                    mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    //Not the owner, ignore
                }
                mutex.Close();
            }
            // Clearing the list makes a second call to Unlock do nothing.
            mutexList.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EagleMutex()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The finalizer passes false and skips Unlock because it runs on another thread, which
            // does not own the mutexes, and the Mutex objects may already have been finalized.
            if (disposing && mutexList != null)
            {
                Unlock();
                mutexList = null;
            }
        }
    }
}
