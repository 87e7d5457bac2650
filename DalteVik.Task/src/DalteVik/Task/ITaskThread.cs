/*
 * Members a task worker exposes: its task-list entry, a description, a work step, its running
 * state and cancellation.
 */
using DalteVik.BusinessObject;

namespace DalteVik.Task
{
    public interface ITaskThread
    {
        boTaskListEntry boTaskListEntry { get; }

        string GetDescription();

        TaskListMessage DoWork();

        bool IsRunning();

        void Cancel();
    }
}
