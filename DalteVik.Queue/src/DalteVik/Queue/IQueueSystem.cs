/*
 * Contract for a message queue backend: connect and disconnect, manage named queues, and send,
 * receive and delete messages addressed by queue name.
 */
using System.Collections.Generic;

namespace DalteVik.Queue
{
    public interface IQueueSystem
    {
        bool Connect();
        bool Disconnect();

        void ListQueues(out List<string> QueueNames, string QueueNamePrefix);
        void CreateQueue(string QueueName);
        void DeleteQueue(string QueueName);

        bool SendMessage(string QueueName, QueueObject Message);
        void ReceiveMessage(string QueueName, out QueueObject Message);
        void DeleteMessage(string QueueName, string MessageId);
    }
}
