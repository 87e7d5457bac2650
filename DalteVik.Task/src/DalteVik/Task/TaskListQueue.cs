/*
 * A process-wide first-in, first-out queue of task-list messages shared across threads; every
 * operation takes a lock on the queue.
 */
using System.Collections.Generic;

namespace DalteVik.Task
{
	public static class TaskListQueue
	{
		private static Queue<TaskListMessage> _queue = new Queue<TaskListMessage>();

		public static int Count()
		{
			lock (_queue)
			{
				return _queue.Count;
			}
		}

		public static TaskListMessage Dequeue()
		{
			lock (_queue)
			{
				if (_queue.Count > 0) 
				{ 
					return _queue.Dequeue();
				}
				// An empty queue yields null instead of an exception, so callers must check for
				// null.
				return null;
			}
		}

		public static void Enqueue(TaskListMessage TaskListMessage)
		{
			lock (_queue)
			{
				_queue.Enqueue(TaskListMessage);
			}
		}
	}
}
