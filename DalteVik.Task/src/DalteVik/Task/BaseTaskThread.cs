/*
 * Gives every task the same shape: it holds one task list entry, and subclasses describe, run,
 * check and cancel it. BroadcastMessage is a shared helper that sends one queue object to a list
 * of stations and sends to the manager station last.
 */
using System;
using System.Collections.Generic;
using DalteVik.Queue;
using DalteVik.BusinessObject;

namespace DalteVik.Task
{
    public abstract class BaseTaskThread : ITaskThread
    {
        public boTaskListEntry boTaskListEntry
        {
            get { return _bo; }
            internal set { _bo = value; }
        }

        public abstract string GetDescription();

        public abstract TaskListMessage DoWork();

        public BaseTaskThread(DalteVik.BusinessObject.boTaskListEntry bo)
        {
            this.boTaskListEntry = bo;
        }

        public abstract bool IsRunning();

        DalteVik.BusinessObject.boTaskListEntry _bo = null;

        public abstract void Cancel();

        /// <summary>
        /// Appends each station to stationsSent on success or to stations on failure, each followed
        /// by ", ", so both strings end in a separator. The manager is the MasterId from the
        /// client/manager config. It is held back and sent once at the end with a " (manager)"
        /// label. For targets A, M, B with manager M, the send order is A, B, M.
        /// </summary>
        internal static void BroadcastMessage(QueueManager qm, QueueObject qo, List<string> TargetStations, ref String stations, ref String stationsSent)
        {
            DalteVik.BusinessObject.boEConnectConfig bo = new DalteVik.BusinessObject.boEConnectConfig();
            bo.Load("client", "manager");
            string managerstation = bo.MasterId;
            bool ManagerFound = false;
            string managerlabel = " (manager)";

            foreach (String tstation in TargetStations)
            {

                if (tstation == managerstation)
                {
                    ManagerFound = true;
                }
                else
                {
                    if (qm.SendMessage(tstation, qo))
                        stationsSent += (tstation + ", ");
                    else
                        stations += (tstation + ", ");
                }

            }

            if (ManagerFound)
            {
                if (qm.SendMessage(managerstation, qo))
                    stationsSent += (managerstation + managerlabel + ", ");
                else
                    stations += (managerstation + managerlabel + ", ");
            }
        }
    }
}
