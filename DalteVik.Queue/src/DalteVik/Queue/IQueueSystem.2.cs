using System.Collections.Generic;

namespace DalteVik.Queue
{
    // the queue system interface will allow us to destribe different
    // types of messaging systems, queues, service bus.
    public interface IQueueSystem
    {
        bool Connect();
        bool Disconnect();

        void ListQueues(out List<string> QueueNames, string QueueNamePrefix);
        void CreateQueue(string QueueName);
        void DeleteQueue(string QueueName);

        bool SendMessage(string QueueName, DalteVik.Queue.QueueObject Message);
        void ReceiveMessage(string QueueName, out DalteVik.Queue.QueueObject Message);
        void DeleteMessage(string QueueName, string MessageId);
    }
}
