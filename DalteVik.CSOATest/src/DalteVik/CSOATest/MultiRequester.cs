/*
 * Repeats one request a set number of times, pausing between rounds, then logs and shows a summary
 * of successes and timing. SendMultipleRequest starts each round with a new CSOAService whose
 * callback is CheckNextRequest. On success, CheckNextRequest counts down, sleeps and calls
 * SendMultipleRequest again, so rounds are chained through callbacks rather than a loop. The run
 * ends with WriteSummary when the count reaches zero, when a response is judged an error, or when
 * the view reports cancellation.
 */
namespace DalteVik.CSOATest
{
    using DalteVik.SharedCSOA;
    using System;
    using System.Diagnostics;

    using System.Xml;

    public class MultiRequester
    {
        string cancelled = string.Empty;
        Action<string> sendCallBack;
        int _TimesToRepeat = 0;

        int _NumberOfRequestSucceeded = 0;
        DateTime _StartTime;
        DateTime _EndTime;
        string _SecondsElapsed;
        string _RequestName;
        string _request;
        Stopwatch watch = new Stopwatch();
        IViewCSOA _viewCsoa = null;
        public int TimesToRepeat { get => _TimesToRepeat; set => _TimesToRepeat = value; }
        public int NumberOfRequestSucceeded { get => _NumberOfRequestSucceeded; set => _NumberOfRequestSucceeded = value; }
        public DateTime StartTime { get => _StartTime; set => _StartTime = value; }
        public DateTime EndTime { get => _EndTime; set => _EndTime = value; }
        public string SecondsElapsed { get => _SecondsElapsed; set => _SecondsElapsed = value; }
        public string RequestName { get => _RequestName; set => _RequestName = value; }
        public string request { get => _request; set => _request = value; }
        private IViewCSOA viewCsoa { get => _viewCsoa; set => _viewCsoa = value; }

        /// <summary>
        /// Timing starts at construction, so the elapsed time spans every round plus the pauses
        /// between them.
        /// </summary>
        public MultiRequester()
        {
            sendCallBack = new Action<string>(CheckNextRequest);
            StartTime = DateTime.Now;
            watch.Start();

        }
        public void SendMultipleRequest(string data, int timesToRepeat, IViewCSOA view)
        {

            TimesToRepeat = timesToRepeat;
            request = data;
            viewCsoa = view;
            // Cancellation is checked only at the start of a round; a round already sent runs to
            // the end.
            if (view.TaskCancelled)
            {
                watch.Stop();
                SecondsElapsed = Math.Ceiling((double)watch.ElapsedMilliseconds / 1000).ToString();
                EndTime = DateTime.Now;
                GetServiceName(request);
                cancelled = "Request is cancelled.";
                WriteSummary();
                return;
            }

            
            // A new service object for each round, with its own error holder.
            var service = new CSOAService();
            if (TimesToRepeat > 0)
            {

                // send blocks until the answer arrives, and CheckNextRequest runs inside it on the
                // receiving thread, so each further round nests one level deeper.
                service.send(data, sendCallBack);

            }
           
            else
            {
                
                watch.Stop();
                // Elapsed milliseconds are rounded up to whole seconds, so 2100 ms gives 3.
                SecondsElapsed = Math.Ceiling((double)watch.ElapsedMilliseconds / 1000).ToString();
                EndTime = DateTime.Now;
                GetServiceName(request);
                WriteSummary();
            }
        }

        public void CheckNextRequest(string response)
        {
            string errorMessage = string.Empty;
            if (!CSOAHelper.HasError(response, out errorMessage))
            {

                // For example, starting at 3 with every response clean, rounds run at counts 3, 2
                // and 1. The count then reaches 0, and the summary reports 3 successes.
                NumberOfRequestSucceeded++;
                TimesToRepeat--;
                // The pause runs on the thread that delivered the response and holds it for
                // SecondsToRepeat seconds.
                System.Threading.Thread.Sleep(viewCsoa.SecondsToRepeat * 1000);

                SendMultipleRequest(request, TimesToRepeat, viewCsoa);
            }
            else
            {
                watch.Stop();
                SecondsElapsed = Math.Ceiling((double)watch.ElapsedMilliseconds / 1000).ToString();
                EndTime = DateTime.Now;
                GetServiceName(request);
                WriteSummary();
            }
        }


        public void GetServiceName(string request)
        {
            try
            {
                request = request.Replace("\r\n", "");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(request);

                string xbroute = "Q";

                //Get all the service inside the request string(There may be mutliple services in request string)
                XmlNodeList serviceList = doc.SelectNodes(xbroute);
                foreach (XmlNode service in serviceList)
                {
                    RequestName = service.Attributes["I"].Value;

                }

            }
            catch (Exception e)
            {
                Console.WriteLine("CSOA: {0}", e.Message);
            }
        }

        public void WriteSummary()
        {
            // The total comes from the view's TimesToRepeat, not from this object's count, which
            // has been decremented by this point.
            string toShow = string.Format("Repeat {0} succeeded {1} times of {2}.",RequestName,NumberOfRequestSucceeded,viewCsoa.TimesToRepeat);
            string timeInfo = string.Format("Starting at {0:HH:mm:ss} and ending at {1:HH:mm:ss}. Elapsed seconds = {2}.", StartTime, EndTime, SecondsElapsed);
            CSOALog.Write(toShow);
            CSOALog.Write(timeInfo);

            if(!string.IsNullOrEmpty(cancelled))
                CSOALog.Write(cancelled);

            // The view's count is reset to 1 only after the summary text has been built from it.
            viewCsoa.TimesToRepeat = 1;
            viewCsoa.form.UpdateResponseText(toShow + "\r\n\n" + timeInfo + "\r\n\n" + cancelled);
            viewCsoa.form.ChangeSendState();
        }
    }
}
