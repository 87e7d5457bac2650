/*
 * Keeps one client's stored list of scheduled task entries and turns messages about those entries
 * into saved changes and thread starts or stops. The constructor loads the list and queues
 * housekeeping messages so that the fixed system tasks exist once, while entries with older task
 * names are queued for deletion. ProcessInput applies one incoming message to the entry with the
 * same instance id and saves. ProcessList later acts on each entry's pending Start or Stop and
 * prunes stale entries. Static helpers send entry messages over a queue connection, map task names
 * to thread classes, and turn enabled entries from the "Scheduler" configuration section into user
 * tasks sent over a socket.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using DalteVik.BusinessObject;
using DalteVik.Helper;
using DalteVik.Queue;
using DalteVik.VelmeDex;


namespace DalteVik.Task
{

    public class TaskList
    {
        /// <summary>
        /// Identifier of the client whose list is loaded and saved; every Load and Save call pairs
        /// it with the "client" key, and newly created sync tasks store it as their QueueId.
        /// </summary>
        private string _listId;
        /// <summary>
        /// In-memory copy of the stored entries, looked up by each entry's
        /// BusinessObjectDetail.InstanceId in Get, Contains and Remove; changes reach storage only
        /// when Save is called.
        /// </summary>
        private boTaskList _taskList;


        /// <summary>
        /// Loading comes before the housekeeping calls so that the Delete and Ensure methods scan
        /// the stored entries; those methods report their decisions as TaskListMessage objects on
        /// TaskListQueue rather than saving the list themselves.
        /// </summary>
        public TaskList(string ListId) 
        {
            _listId = ListId;
            _taskList = new boTaskList();
            _taskList.Load("client", _listId);

            // A failed TryParse sets syncInterval to 0, so the fallback assignment is what
            // restores 60; for example "abc" gives 60 while "30" gives a 30-second interval. No
            // range check follows, so any integer string is used as written.
            int syncInterval = 60;
            if (!Int32.TryParse(TaskWorker.GetSettingsValue("CheckInSeconds"), out syncInterval)) syncInterval = 60;

            // StatusSchedule and ClientStatusSchedule are built identically, both running every
            // syncInterval seconds; the first is handed to the ZZQueueSync entry and the second to
            // the StatusSync entry.
            boTaskListSchedule StatusSchedule = new boTaskListSchedule()
            {
                ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery,
                RunEveryValue = syncInterval,
                RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Seconds
            };
            boTaskListSchedule ClientStatusSchedule = new boTaskListSchedule()
            {
                ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery,
                RunEveryValue = syncInterval,
                RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Seconds
            };
            boTaskListSchedule PendingActionQueueSchedule = new boTaskListSchedule()
            {
                ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery,
                RunEveryValue = 1,
                RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Minutes
            };
            boTaskListSchedule CheckAcmsSchedule = new boTaskListSchedule()
            {
                ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery,
                RunEveryValue = 8,
                RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Hours
            };
            // Runs once a day; StartTime keeps DateTime.MinValue's year, month and day and sets
            // only hour 1, minute 0, second 0.
            boTaskListSchedule CapturePinPadInfo = new boTaskListSchedule()
            {
                ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery,
                RunEveryValue = 1,
                RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Days,
                StartTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, 1, 0, 0)
            };

            // The three deletions are enqueued before any of the Ensure messages, so removals of
            // the ClientStatus, ManagerStatus and QueueSync entries sit ahead of the create and
            // enable requests on the queue.
            DeleteClientStatus();
            DeleteManagerStatus();
            DeleteQueueSync();
            EnsureZZStatusSyncExists(ClientStatusSchedule);
            EnsureZZQueueSyncExists(StatusSchedule);
            EnsureCapturePinPadExists(CapturePinPadInfo);

        }


        /// <summary>
        /// The break stops at the first entry named QueueSync, so any further entries with that
        /// name get no Delete message from this call.
        /// </summary>
        private void DeleteQueueSync()
        {
            foreach (boTaskListEntry btsi in _taskList.GetAll())
            {
                if (btsi.TaskName == "QueueSync")
                {
                    TaskListMessage tlm = new TaskListMessage(btsi, "Delete");
                    TaskListQueue.Enqueue(tlm);
                    break;
                }
            }
        }
        /// <summary>
        /// Same single-match rule as DeleteQueueSync, for the task name ClientStatus.
        /// </summary>
        private void DeleteClientStatus()
        {
            foreach (boTaskListEntry btsi in _taskList.GetAll())
            {
                if (btsi.TaskName == "ClientStatus")
                {
                    TaskListMessage tlm = new TaskListMessage(btsi, "Delete");
                    TaskListQueue.Enqueue(tlm);
                    break;
                }
            }
        }
        /// <summary>
        /// Same single-match rule as DeleteQueueSync, for the task name ManagerStatus.
        /// </summary>
        private void DeleteManagerStatus()
        {
            foreach (boTaskListEntry btsi in _taskList.GetAll())
            {
                if (btsi.TaskName == "ManagerStatus")
                {
                    TaskListMessage tlm = new TaskListMessage(btsi, "Delete");
                    TaskListQueue.Enqueue(tlm);
                    break;
                }
            }
        }

        /// <summary>
        /// Reduces non-Internal CapturePinPadInfo entries to one: the first match takes the daily
        /// schedule and is queued for Enable when disabled, every later match is queued for Delete,
        /// and when none matched a new System entry is queued for creation. Internal entries with
        /// this name are ignored entirely, so they neither count as existing nor get deleted.
        /// </summary>
        private void EnsureCapturePinPadExists(boTaskListSchedule schedule)
        {
            bool CapturePinPadExists = false;
            int CaptureCount = 0;

            foreach (boTaskListEntry btsi in _taskList.GetAll())
            {
                if (btsi.TaskName == "CapturePinPadInfo" && btsi.TaskType != boTaskListEntry.TaskTypeEnum.Internal)
                {
                    CapturePinPadExists = true;
                    CaptureCount++;

                    // With two matching entries, CaptureCount reaches 2 on the second one, so that
                    // one is deleted and the first one found is kept.
                    if (CaptureCount > 1)
                    {
                        TaskListMessage tlm = new TaskListMessage(btsi, "Delete");
                        TaskListQueue.Enqueue(tlm);
                    }
                    else
                    {
                        // The schedule is set on the loaded entry object itself; only the Enable
                        // case produces a queued message.
                        btsi.SetScheduleObject(schedule);
                        if (!btsi.Enabled)
                        {
                            TaskListMessage tlm = new TaskListMessage(btsi, "Enable");
                            TaskListQueue.Enqueue(tlm);
                        }
                    }
                }
            }

            if (!CapturePinPadExists)
            {
                // The default boParamCapturePinPadInfo is serialized with ToString and becomes the
                // new entry's parameter string; no fields are set before serializing.
                boParamCapturePinPadInfo bo3 = new boParamCapturePinPadInfo();
                string boParam = bo3.ToString();
                boTaskListEntry.TaskTypeEnum taskType = boTaskListEntry.TaskTypeEnum.System;

                TaskListMessage tlm = TaskListMessage.CreateMessage("CapturePinPadInfo", boParam, schedule, taskType);
                TaskListQueue.Enqueue(tlm);
            }
        }

        /// <summary>
        /// Same first-kept, later-deleted pattern as EnsureCapturePinPadExists, but for ZZQueueSync
        /// entries of any task type, Internal included.
        /// </summary>
        private void EnsureZZQueueSyncExists(boTaskListSchedule schedule)
        {
            bool QSExists = false;
            int cnt = 0;
            boParamZZQueueSync bo;

            foreach (boTaskListEntry btsi in _taskList.GetAll())
            {
                if (btsi.TaskName == "ZZQueueSync")
                {
                    bo = new boParamZZQueueSync();
                    bo.FromString(btsi.ParameterObjectString);

                    QSExists = true;
                    cnt++;

                    // cnt counts matches in list order, so whichever ZZQueueSync entry GetAll
                    // returns first survives and every one after it is queued for Delete.
                    if (cnt > 1)
                    {
                        TaskListMessage tlm = new TaskListMessage(btsi, "Delete");
                        TaskListQueue.Enqueue(tlm);
                    }
                    else
                    {
                        btsi.SetScheduleObject(schedule);
                        if (!btsi.Enabled)
                        {
                            TaskListMessage tlm = new TaskListMessage(btsi, "Enable");
                            TaskListQueue.Enqueue(tlm);
                        }
                    }
                }
            }

            if(!QSExists)
            {
                // A newly created entry carries _listId as its QueueId, serialized into the
                // parameter string that CreateMessage pairs with the caller's schedule as a System
                // task.
                bo = new boParamZZQueueSync();
                bo.QueueId = _listId;
                string boParam = bo.ToString();
                boTaskListEntry.TaskTypeEnum taskType = boTaskListEntry.TaskTypeEnum.System;

                TaskListMessage tlm = TaskListMessage.CreateMessage("ZZQueueSync", boParam, schedule, taskType);
                TaskListQueue.Enqueue(tlm);
            }
        }

        /// <summary>
        /// Matches the task name "StatusSync", the name ResolveTask maps to TaskZZStatusSync; the
        /// first such entry is kept and re-enabled if needed, later ones are queued for Delete, and
        /// a missing one is created with _listId as QueueId.
        /// </summary>
        private void EnsureZZStatusSyncExists(boTaskListSchedule schedule)
        {
            bool SSExists = false;
            int cnt = 0;
            boParamZZStatusSync bo;

            foreach (boTaskListEntry btsi in _taskList.GetAll())
            {
                if (btsi.TaskName == "StatusSync")
                {
                    bo = new boParamZZStatusSync();
                    bo.FromString(btsi.ParameterObjectString);

                    SSExists = true;
                    cnt++;

                    if (cnt > 1)
                    {
                        TaskListMessage tlm = new TaskListMessage(btsi, "Delete");
                        TaskListQueue.Enqueue(tlm);
                    }
                    else
                    {
                        btsi.SetScheduleObject(schedule);
                        if (!btsi.Enabled)
                        {
                            TaskListMessage tlm = new TaskListMessage(btsi, "Enable");
                            TaskListQueue.Enqueue(tlm);
                        }
                    }
                }
            }

            if (!SSExists)
            {
                bo = new boParamZZStatusSync();
                bo.QueueId = _listId;
                string boParam = bo.ToString();
                boTaskListEntry.TaskTypeEnum taskType = boTaskListEntry.TaskTypeEnum.System;

                TaskListMessage tlm = TaskListMessage.CreateMessage("StatusSync", boParam, schedule, taskType);
                TaskListQueue.Enqueue(tlm);
            }
        }

        /// <summary>
        /// Applies one message to the stored entry with the same instance id in two steps: the
        /// first switch handles deletion or inserts an unknown entry, and the second copies the
        /// fields that belong to the action before the entry is added back and the list saved.
        /// Action text is trimmed and lowercased in both switches, so " Enable " and "enable" act
        /// the same.
        /// </summary>
        public void ProcessInput(TaskListMessage tlm)
        {
            boTaskListMessage boTLM = tlm.GetBO();

            boTaskListEntry boTLE = new boTaskListEntry();
            // The entry travels inside the message as a string; if it does not parse, the method
            // returns without touching the list.
            bool entryRead = boTLE.FromString(boTLM.TaskListEntryString);

            if (boTLE == null || !entryRead) { return; }

            switch (boTLM.Action.Trim().ToLower())
            {
                case "delete":
                    // A delete removes, saves and returns at once, so the second switch never sees
                    // one.
                    _taskList.Remove(boTLE.BusinessObjectDetail.InstanceId);
                    _taskList.Save("client", _listId);
                    return;
                default:
                    // An unknown instance id is added as enabled with no pending action, whatever
                    // flags the message carried; an entry already in the list is left as stored
                    // for the second switch to update.
                    if (!_taskList.Contains(boTLE.BusinessObjectDetail.InstanceId))
                    {
                        boTLE.Enabled = true;
                        boTLE.PendingAction = boTaskListEntry.PendingActionEnum.None;
                        _taskList.Add(boTLE);
                    }
                    break;
            }

            //// same instance ID or new TaskListEntry
            boTaskListEntry taskListEntry = _taskList.Get(boTLE.BusinessObjectDetail.InstanceId);

            // Each case copies only the fields it names from the incoming entry; everything else
            // keeps the stored values.
            switch (boTLM.Action.Trim().ToLower())
            {
                // Copies parameters, schedule and custom action but leaves Enabled and the current
                // state untouched.
                case "change":
                    taskListEntry.ParameterObjectString = boTLE.ParameterObjectString;
                    taskListEntry.SetScheduleObject(boTLE.GetScheduleObject());
                    taskListEntry.CustomAction = boTLE.CustomAction;
                    break;
                case "enable":
                    taskListEntry.Enabled = true;
                    break;
                case "disable":
                    taskListEntry.Enabled = false;
                    break;
                // Stamps LastRunDateTime with the local time now rather than the message's value,
                // and sets the Retry flag that ProcessList clears after a start or stop.
                case "retry":
                    taskListEntry.SetScheduleObject(boTLE.GetScheduleObject());
                    taskListEntry.LastRunDateTime = DateTime.Now;
                    taskListEntry.Retry = true;
                    break;
                case "schedule":
                    taskListEntry.SetScheduleObject(boTLE.GetScheduleObject());
                    taskListEntry.CustomAction = boTLE.CustomAction;
                    taskListEntry.CurrentState = boTaskListEntry.CurrentStateEnum.Scheduled;
                    break;
                // Only records the request; ProcessList performs the actual start on its next pass
                // by reading PendingAction.
                case "start":
                    taskListEntry.PendingAction = boTaskListEntry.PendingActionEnum.Start;
                    taskListEntry.CustomAction = boTLE.CustomAction;
                    // The test reads the incoming entry's CurrentState, not the stored one; for an
                    // immediate start of a disabled task the stored entry is rescheduled, enabled
                    // and tagged "StateChanged" instead of "Immediate".
                    if (boTLE.CustomAction == "Immediate" && boTLE.CurrentState == boTaskListEntry.CurrentStateEnum.Disabled)
                    {
                        taskListEntry.CurrentState = boTaskListEntry.CurrentStateEnum.Scheduled;
                        taskListEntry.CustomAction = "StateChanged";
                        taskListEntry.Enabled = true;
                    }
                    break;
                // Clears the pending action set by "start" and records the local time as the last
                // run.
                case "started":
                    taskListEntry.LastRunDateTime = DateTime.Now;
                    taskListEntry.PendingAction = boTaskListEntry.PendingActionEnum.None;
                    break;
                case "stop":
                    taskListEntry.LastRunDateTime = DateTime.Now;
                    taskListEntry.PendingAction = boTaskListEntry.PendingActionEnum.Stop;
                    break;
                // The run time is copied only when the state object just applied leaves
                // CurrentState at Ran; an "Immediate" marker is cleared once a status arrives, and
                // any other CustomAction value is kept.
                case "status":
                    taskListEntry.StatusString = boTLM.StatusString;
                    taskListEntry.SetStateObject(boTLE.GetStateObject());
                    if (taskListEntry.CurrentState == boTaskListEntry.CurrentStateEnum.Ran)
                    {
                        taskListEntry.LastRunDateTime = boTLE.LastRunDateTime;
                    }
                    if (boTLE.CustomAction == "Immediate")
                    {
                        taskListEntry.CustomAction = "";
                    }
                    break;
                // Falls through to the save, so a new entry inserted by the first switch is stored
                // with the defaults set there.
                case "create":
                    // no-op
                    break;
                // An unrecognised action returns before saving, so nothing it inserted in the
                // first switch is written to storage by this call.
                default:
                    // no-op
                    return;
            }
            // Add receives the entry fetched by the same instance id, then the whole list is saved
            // under the "client" key and _listId.
            _taskList.Add(taskListEntry);
            _taskList.Save("client", _listId);
        }

        /// <summary>
        /// Works in two passes. The first wraps every stored entry in a refreshed TaskListEntry,
        /// performs pending starts and stops, and saves each entry whose serialized form changed.
        /// The second reloads the list and removes old Disabled internal entries and old Inactive
        /// ones, saving once if any were removed.
        /// </summary>
        public void ProcessList()
        {
            List<boTaskListEntry> taskList = _taskList.GetAll();
            List<TaskListEntry> tlTaskList = new List<TaskListEntry>();

            // Building the whole wrapper list first lets the duplicate check below compare each
            // entry against all the others in their refreshed state.
            foreach (boTaskListEntry bo in taskList)
            {
                TaskListEntry tle = new TaskListEntry(bo);
                tle.Refresh();
                tlTaskList.Add(tle);
            }

            foreach (TaskListEntry tlEntry in tlTaskList)
            { 
                boTaskListEntry bo = tlEntry.GetBO();
                // The serialized string taken before any change is the change detector: the entry
                // is saved only when its ToString output differs afterwards.
                string oldString = bo.ToString();

                switch (bo.PendingAction)
                {
                    case boTaskListEntry.PendingActionEnum.Start:
                        // A Takeover entry starts only on the client whose id matches MasterId in
                        // the stored manager config; elsewhere a disable message is queued and the
                        // break leaves the switch, so nothing starts and no field of the entry
                        // changes.
                        if(bo.TaskType == boTaskListEntry.TaskTypeEnum.Takeover)
                        {
                            boEConnectConfig bec = new boEConnectConfig();
                            bec.Load("client", "manager");
                            if (bec.MasterId != PathHelper.GetClientId())
                            {
                                TaskListMessage tlmMessage = new TaskListMessage(bo, "disable");
                                TaskListQueue.Enqueue(tlmMessage);
                                break;
                            }
                        }

                        // bStart stays true unless another entry with the same task name blocks
                        // the start; the scan stops at the first blocker.
                        bool bStart = true;
                        foreach (TaskListEntry itlEntry in tlTaskList)
                        {
                            boTaskListEntry ibo = itlEntry.GetBO();
                            if (ibo.TaskName == bo.TaskName)
                            {
                                // NOTE: reference compares entries in List - means we aren't checking ourselves.
                                if (bo != ibo)
                                {
                                    // Retiring applies only to Internal tasks other than "Reboot"
                                    // when a same-named, same-type, same-CustomAction entry is
                                    // enabled and neither Inactive nor Disabled. The current entry
                                    // is then set Inactive, disabled, given an empty schedule and
                                    // a fresh LastRunDateTime, so the second pass removes it once
                                    // a day has passed.
                                    if (itlEntry.IsEnabled()
                                        && ibo.CurrentState != boTaskListEntry.CurrentStateEnum.Inactive
                                        && ibo.CurrentState != boTaskListEntry.CurrentStateEnum.Disabled
                                        && bo.TaskType == ibo.TaskType
                                        && bo.TaskName == ibo.TaskName
                                        && bo.CustomAction == ibo.CustomAction
                                        && bo.TaskType == boTaskListEntry.TaskTypeEnum.Internal
                                        //// but don't disable reboots
                                        && bo.CustomAction != "Reboot")
                                    {
                                        // Dup found that's still active so don't start it
                                        EagleLog.Write("Disabling duplicate task: " + bo.TaskName, EagleLog.LogEntryType.Information);
                                        bStart = false;
                                        // Mark current task for deletion
                                        bo.CurrentState = boTaskListEntry.CurrentStateEnum.Inactive;
                                        bo.SetScheduleObject(new boTaskListSchedule());
                                        bo.Enabled = false;
                                        bo.LastRunDateTime = DateTime.Now;
                                        bo.PendingAction = boTaskListEntry.PendingActionEnum.None;
                                        bo.Retry = false;
                                        // let remove function clean it up rather than disabling
                                        break;
                                    }
                                    // This check is reached for a same-named entry of any type, so
                                    // a running duplicate of a user or system task also blocks the
                                    // start without changing the current entry.
                                    if (TaskListThread.IsRunning(ibo))
                                    {
                                        // Dup found that's still running so don't start it
                                        bStart = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (bStart)
                        {
                            // After the thread starts, the run time is stamped and PendingAction
                            // and Retry are cleared, so the next ProcessList call does not start
                            // it again.
                            TaskListThread.Start(tlEntry);

                            bo.LastRunDateTime = DateTime.Now;
                            bo.PendingAction = boTaskListEntry.PendingActionEnum.None;
                            bo.Retry = false;
                        }
                        break;
                    case boTaskListEntry.PendingActionEnum.Stop:
                        // A stop skips the takeover and duplicate checks and clears the same
                        // fields as a start.
                        TaskListThread.Stop(tlEntry);

                        bo.LastRunDateTime = DateTime.Now;
                        bo.PendingAction = boTaskListEntry.PendingActionEnum.None;
                        bo.Retry = false;
                        break;
                }

                // An unchanged entry costs no save; each changed entry triggers its own Save of
                // the whole list.
                if (oldString != bo.ToString())
                {
                    _taskList.Add(bo);
                    _taskList.Save("client", _listId);
                }
            }

            bool saveTaskList = false;

            // The list is read again so the cleanup sees what was just saved, including entries
            // retired above.
            taskList = _taskList.GetAll();
            tlTaskList = new List<TaskListEntry>();

            foreach (boTaskListEntry bo in taskList)
            {
                TaskListEntry tle = new TaskListEntry(bo);
                tle.Refresh();
                // Entries still waiting on a start or stop are never pruned, whatever their state.
                if (bo.PendingAction == boTaskListEntry.PendingActionEnum.None)
                {
                    // Disabled Internal entries are removed once LastRunDateTime is more than a
                    // day old: with a last run yesterday at 12:00 and now today at 13:00, the
                    // cutoff is yesterday at 13:00, so the entry goes.
                    if (bo.CurrentState == boTaskListEntry.CurrentStateEnum.Disabled && bo.TaskType == boTaskListEntry.TaskTypeEnum.Internal)
                    {
                        // This cleanup exists because we disable internal tasks when a checkin fails,
                        // but we don't want to do that forever, so this remove it after a day of being
                        // disabled.
                        if (bo.LastRunDateTime < DateTime.Now.AddDays(-1))
                        {
                            EagleLog.Write("Removing old disabled task from the list: " + bo.TaskName, EagleLog.LogEntryType.Information);
                            _taskList.Remove(bo.BusinessObjectDetail.InstanceId);
                            saveTaskList = true;
                        }
                    }
                    else if (bo.CurrentState == boTaskListEntry.CurrentStateEnum.Inactive)
                    {
                        // Anything inactive for over a day is an old one-time command that didn't get 
                        // cleaned up, so we toss.
                        if((bo.LastRunDateTime > DateTime.MinValue.AddDays(1)) && bo.LastRunDateTime < DateTime.Now.AddDays(-1))
                        {
                            // The lower bound skips entries whose LastRunDateTime is still at or
                            // within a day of DateTime.MinValue, so only an Inactive entry with a
                            // real run time older than one day reaches this removal.
                            EagleLog.Write("Removing old inactive task from the list: " + bo.TaskName, EagleLog.LogEntryType.Information);
                            _taskList.Remove(bo.BusinessObjectDetail.InstanceId);
                            saveTaskList = true;
                        }
                    }
                }
            }

            // Removals in this pass share a single save at the end rather than one per entry.
            if (saveTaskList)
            {
                _taskList.Save("client", _listId);
            }
        }

        /// <summary>
        /// Returns each entry after its wrapper's Refresh, so callers see the refreshed values
        /// rather than only the stored ones.
        /// </summary>
        public List<boTaskListEntry> GetList()
        {
            List<boTaskListEntry> Tasks = new List<boTaskListEntry>();

            foreach (boTaskListEntry bo in _taskList.GetAll())
            {
                TaskListEntry tle = new TaskListEntry(bo);
                tle.Refresh();
                Tasks.Add(tle.GetBO());
            }

            return Tasks;
        }

        /// <summary>
        /// Every entry whose type is not User is returned, so System, Internal and Takeover entries
        /// all appear; unlike the other two getters, no Refresh is run.
        /// </summary>
        public List<boTaskListEntry> GetListInternalTasks()
        {
            List<boTaskListEntry> Tasks = new List<boTaskListEntry>();

            foreach (boTaskListEntry bo in _taskList.GetAll())
            {
                if (bo.TaskType != boTaskListEntry.TaskTypeEnum.User)
                {
                    TaskListEntry tle = new TaskListEntry(bo);
                    Tasks.Add(tle.GetBO());
                }
            }

            return Tasks;
        }

        /// <summary>
        /// Returns only User entries, refreshed; RunTakeOverTasks uses this list to find a user
        /// task with the same name before replacing it.
        /// </summary>
        public List<boTaskListEntry> GetListUserTasks()
        {
            List<boTaskListEntry> Tasks = new List<boTaskListEntry>();

            foreach (boTaskListEntry bo in _taskList.GetAll())
            {
                if (bo.TaskType == boTaskListEntry.TaskTypeEnum.User)
                {
                    TaskListEntry tle = new TaskListEntry(bo);
                    tle.Refresh();
                    Tasks.Add(tle.GetBO());
                }
            }

            return Tasks;
        }

        /// <summary>
        /// Initialize the TaskListMessage from an ITaskThread before passing them off to SendMessage
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <param name="Action"></param>
        /// <param name="TaskObject"></param>
        public static void SendMessage(string From, string To, string Action, ITaskThread TaskObject)
        {
            // Forwards the entry held by the thread object, so the message carries that thread's
            // current entry.
            SendMessage(From, To, Action, TaskObject.boTaskListEntry);
        }

        /// <summary>
        /// Given a boTaskListEntry and an Action, implant the action within a TaskListMessage and attempt to gain a connection with eConnect.
        /// If the connection succeeds, push the TaskListMessage as a QueueObject and then disconnect. If the connection fails, return early.
        /// </summary>
        /// <param name="From">ClientID of the sender</param>
        /// <param name="To"></param>
        /// <param name="Action"></param>
        /// <param name="boTaskListEntry"></param>
        public static void SendMessage(string From, string To, string Action, boTaskListEntry boTaskListEntry)
        {
            TaskListMessage tlm = new TaskListMessage(boTaskListEntry, Action);
            QueueManager qm = new QueueManager();
            
            // Connection to eConnect failed, so disconnect and return early
            if (!qm.Connect()) { qm.Disconnect(); return; }           

            // Each send draws a new number from boIncremental.GetNextMessageInt for the
            // QueueObject; the method returns nothing, so callers cannot tell a failed connection
            // from a sent message.
            qm.SendMessage(To, QueueObject.Create(From, tlm.ToString(), boIncremental.GetNextMessageInt()));
            qm.Disconnect();
        }

        /// <summary>
        /// Create the ITaskThread matching the entry's task name and return the instance.
        /// </summary>
        /// <param name="bo"></param>
        public static ITaskThread ResolveTask(boTaskListEntry bo)
        {
            // Returns null both for a null entry and for any task name not listed; matching is
            // exact and case sensitive, so "reboot" yields null while "Reboot" yields a
            // TaskReboot.
            ITaskThread t = null;
            if (bo == null) { return t; }
            // The names written by RunTakeOverTasks and by the constructor's Ensure methods must
            // appear here verbatim for those entries to map to a thread class.
            switch (bo.TaskName)
            {
                case "ManagerStatus":
                    t = new TaskManagerStatus(bo);
                    break;
                case "ServiceController":
                    t = new TaskServiceController(bo);
                    break;
                case "Offline Incremental":
                    t = new TaskEagleGetOffline(bo);
                    break;
                case "Offline Full Refresh":
                    t = new TaskEagleGetOfflineFullRefresh(bo);
                    break;
                case "QueueSync":
                    t = new TaskQueueSync(bo);
                    break;
                case "Reboot":
                    t = new TaskReboot(bo);
                    break;
                case "CapturePinPadInfo":
                    t = new TaskCapturePinPadInfo(bo);
                    break;
                case "ZZQueueSync":
                    t = new TaskZZQueueSync(bo);
                    break;
                case "StatusSync":
                    t = new TaskZZStatusSync(bo);
                    break;
                case "SendStatus":
                    t = new TaskZZSendStatus(bo);
                    break;
                case "SettingsGet":
                    t = new TaskZZSettingsGet(bo);
                    break;
                case "Print Test Page":
                    t = new TaskTestPrintEx(bo);
                    break;
                case "GenericCommand":
                    t = new TaskGenericCommandEx(bo);
                    break;
                case "eSync Publish":
                    t = new TaskEsyncPublish(bo);
                    break;
                case "eSync Subscribe":
                    t = new TaskEsyncSubscribe(bo);
                    break;
                case "Download MCL (Eagle for Auto ONLY)":
                    t = new TaskDownloadMCL(bo);
                    break;
                case "Download ObriTo Images":
                    t = new TaskDownloadObriToImages(bo);
                    break;
                case "Upload MCL (Eagle for Auto ONLY)":
                    t = new TaskUploadMCL(bo);
                    break;
                case "Upload Offline POS Transactions":
                    t = new TaskUploadOfflinePosTransaction(bo);
                    break;
                case "Update Views":
                    t = new TaskUpdateViews(bo);
                    break;
                case "CSOA License":
                    t = new TaskCSOALicense(bo);
                    break;
            }
            return t;
        }

        // Return number of tasks taken over.
        public static int RunTakeOverTasks(bool checkLastRun, bool checkFlag)
        {
            // Counts only tasks whose new schedule the socket accepted with "OK".
            int count = 0;
            string slist = "Scheduler";
            EagleConfiguration ec = new EagleConfiguration();
            // The flag counts as on when its uppercased first character is T, Y or 1, so "true",
            // "yes" and "1" pass, while "False" or an empty value returns 0 whenever checkFlag is
            // set.
            string strFlag = ec.Get3appsValue("eConnect", "TakeoverScheduler", "False");
            if (checkFlag && (string.IsNullOrEmpty(strFlag) || (strFlag.ToUpper()[0] != 'T' && strFlag.ToUpper()[0] != 'Y' && strFlag.ToUpper()[0] != '1')))
                return 0;
            // With checkLastRun set, a stored stamp less than 24 hours old returns 0, and a
            // missing or unparsable stamp also returns 0; only a call with checkLastRun false
            // writes the first stamp.
            if (checkLastRun)
            {
                // June 2013, run this once a day rather than every poll. 
                DateTime t;
                if (DateTime.TryParse(ec.Get3appsValue("eConnect", "TakeoverSchedulerLastRun", ""), out t))
                {
                    if ((DateTime.Now - t).TotalHours < 24)
                    {
                        return 0; // already run it once today.
                    }
                }
                else
                {
                    return 0;
                }
            }
            // The stamp is written before any task is handled, so a run that fails part way still
            // counts for the 24-hour check.
            ec.Write3appsValue("eConnect", "TakeoverSchedulerLastRun", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // actually run it
            List<string> tlist = ec.Get3appKeys(slist);
            // Each key in the "Scheduler" section holds one pipe-separated task description; every
            // key is handled in its own try, so one bad entry is logged and the loop moves on.
            foreach (string task in tlist)
            {
                try
                {
                    string taskinfo = ec.Get3appsValue(slist, task, "");
                    // StringSplitOptions.None keeps empty fields, so positions stay fixed when
                    // optional parts are blank; for example "L|DOWNLOAD|01300000||||0|Enabled|0"
                    // splits into exactly nine fields.
                    string[] taskinfos = taskinfo.Split(new String[]{"|"}, StringSplitOptions.None);
                    // 0 - schedule type (optional)
                    // 1 - operation
                    // 2 - time of day
                    // 3 - days of week to run (optional)
                    // 4 - start date (optional)
                    // 5 - end date (optional)
                    // 6 - repeat?
                    // 7 - status
                    // 8 - reboot has to be run on weekend.

                    if (taskinfos.Length < 9)
                    {
                        // Entries with fewer than nine fields are skipped silently, before any
                        // index beyond the first is read.
                        continue;
                    }

                    bool bEnabled = false;
                    string currentTask = task;
                    string sDays = taskinfos[3].Trim().ToUpper();
                    int daysOfWeek;
                    int iReboot = 0;
                    // A non-numeric reboot field leaves iReboot at 0, the same as no reboot.
                    Int32.TryParse(taskinfos[8], out iReboot);

                    // Only the exact, case-sensitive status "Enabled" goes on; a successful
                    // takeover rewrites it to "Disabled", so each key is taken over once.
                    if (taskinfos[7] != "Enabled")
                    {
                        continue;
                    }
                    bEnabled = true;

                    // A days field that parses as an integer is skipped unless the reboot flag is
                    // 1, while letter codes fall through; in the nine-field example the empty days
                    // field does not parse, so that entry proceeds.
                    if (Int32.TryParse(sDays, out daysOfWeek) && iReboot != 1)
                    {
                        continue;
                    }
                    // parse time
                    DateTime dt = DateTime.ParseExact(taskinfos[2], "HHmmssff", CultureInfo.CurrentCulture);
                    // dt comes from an eight-digit hours, minutes, seconds and hundredths field
                    // such as 01300000 for 01:30:00; a field in any other shape throws in
                    // ParseExact and lands in the catch, skipping this key.
                    boTaskListEntry bo = new boTaskListEntry();
                    bo.TaskType = boTaskListEntry.TaskTypeEnum.User;
                    bo.Enabled = bEnabled;
                    boTaskListSchedule boSchedule = new boTaskListSchedule();
                    boSchedule.ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery;
                    // Every taken-over task becomes a RunEvery schedule of one day starting at dt,
                    // with random delay and stop time both switched off.
                    boSchedule.RunEveryValue = 1;
                    boSchedule.RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Days;
                    boSchedule.StartTime = dt;
                    boSchedule.RandomDelayEnabled = false;
                    boSchedule.StopTimeEnabled = false;
                    boSchedule.StopTime = DateTime.Today + new TimeSpan(4, 30, 0);
                    boSchedule.DateAdded = DateTime.Now;

                    // With the reboot flag set, day-of-week filtering is turned off and sDays is
                    // cleared, which makes every RunOnDay flag below true.
                    if (iReboot == 1) // reboot flag
                    {
                        boSchedule.RunOnDaysEnabled = false;
                        sDays = ""; // just set.
                    }
                    else
                    {
                        boSchedule.RunOnDaysEnabled = true;
                    }
                    // Letters A to G stand for Monday to Sunday and an empty string enables all
                    // seven; because sDays was trimmed and uppercased, " ace" enables Monday,
                    // Wednesday and Friday only.
                    boSchedule.RunOnDayMonEnabled = (string.IsNullOrEmpty(sDays) || (sDays.IndexOf("A") >= 0));
                    boSchedule.RunOnDayTueEnabled = (string.IsNullOrEmpty(sDays) || (sDays.IndexOf("B") >= 0));
                    boSchedule.RunOnDayWedEnabled = (string.IsNullOrEmpty(sDays) || (sDays.IndexOf("C") >= 0));
                    boSchedule.RunOnDayThuEnabled = (string.IsNullOrEmpty(sDays) || (sDays.IndexOf("D") >= 0));
                    boSchedule.RunOnDayFriEnabled = (string.IsNullOrEmpty(sDays) || sDays.IndexOf("E") >= 0);
                    boSchedule.RunOnDaySatEnabled = (string.IsNullOrEmpty(sDays) || sDays.IndexOf("F") >= 0);
                    boSchedule.RunOnDaySunEnabled = (string.IsNullOrEmpty(sDays) || sDays.IndexOf("G") >= 0);

                    // get task name
                    switch (taskinfos[0].ToUpper())
                    {
                        // Type R becomes a Reboot task whatever the operation field says, with a
                        // random delay value of 15 and a kill-after value of 10.
                        case "R":
                            bo.TaskName = "Reboot";
                            boSchedule.RandomDelayValue = 15;
                            boSchedule.KillAfterValue = 10;
                            break;
                        // Type L maps the uppercased operation name to a task name ResolveTask
                        // knows; an unknown operation hits continue, which skips to the next
                        // configuration key rather than just leaving the switch.
                        case "L":
                            switch (taskinfos[1].ToUpper())
                            {
                                case "DOWNLOAD":
                                    bo.TaskName = "Offline Incremental";
                                    break;
                                case "FULLDOWNLOAD":
                                    bo.TaskName = "Offline Full Refresh";
                                    break;
                                case "UPLOAD":
                                    bo.TaskName = "Upload Offline POS Transactions";
                                    break;
                                case "OBRITOIMAGES":
                                    bo.TaskName ="Download ObriTo Images";
                                    break;
                                case "DOWNLOAD MCL":
                                    bo.TaskName = "Download MCL (Eagle for Auto ONLY)";
                                    break;
                                case "UPLOAD MCL":
                                    bo.TaskName = "Upload MCL (Eagle for Auto ONLY)";
                                    break;
                                case "ESYNC SUBSCRIBE":
                                    bo.TaskName = "eSync Subscribe";
                                    break;
                                case "ESYNC PUBLISH":
                                    bo.TaskName = "eSync Publish";
                                    break;
                                default:
                                    continue;
                            }
                            // All L-type tasks share these delay and kill-after values, larger
                            // than the reboot values set above.
                            boSchedule.RandomDelayValue = 60;
                            boSchedule.KillAfterValue = 120;
                            break;
                        // Any other schedule type, including an empty first field, is skipped.
                        default:
                            continue;
                    }
                    // encode into the task object
                    bo.SetScheduleObject(boSchedule);

                    // check if a task with this name exists, and delete it.
                    bool delexisting = false;
                    // Constructing a TaskList reloads the stored list and runs the constructor's
                    // housekeeping, which may enqueue messages, once for every key that reaches
                    // this point.
                    TaskList tlm = new TaskList(PathHelper.GetClientId());
                    foreach (boTaskListEntry btsi in tlm.GetListUserTasks())
                    {
                        // Each same-named user task is sent a Delete over the socket; an "OK"
                        // reply ends the scan, while any other reply sets delexisting and the scan
                        // moves on to the next match.
                        if (btsi.TaskName == bo.TaskName)
                        {
                            TaskListMessage tlmsg = new TaskListMessage(btsi, "Delete");
                            string delmsg = SocketHelper.SocketTalker(tlmsg.ToString());
                            if (delmsg == "OK")
                            {
                                break; // deleted.
                            }
                            delexisting = true;
                        }
                    }
                    // If any delete was not confirmed, the key stays Enabled in configuration and
                    // is retried on a later call instead of creating a second task with the same
                    // name.
                    if (delexisting)
                    {
                        continue; // leave for next check.
                    }
                    // immediately kick off the new schedule
                    TaskListMessage msg = TaskListMessage.CreateMessage(bo);
                    // The new entry goes over the socket as a create message, and the reply
                    // decides whether the configuration entry is retired.
                    string ret = SocketHelper.SocketTalker(msg.ToString());

                    // if OK, disable. 
                    if (ret == "OK")
                    {
                        // On "OK", field 7 is rewritten to "Disabled" and all fields are joined
                        // back with pipes, so later runs skip this key at the status check; any
                        // other reply leaves it Enabled for another try.
                        count++;
                        taskinfos[7] = "Disabled";
                        string newTask = String.Join("|",taskinfos);
                        ec.Write3appsValue(slist, task, newTask);
                        string logmsg = "Takeover of task \"" + task + "\" " + bo.TaskName + " - Complete";
                        EagleLog.Write(logmsg, EagleLog.LogEntryType.Information);
                        ZZLog.LogRequest("AuditLog", logmsg);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, such as a malformed time field, are logged and the loop
                    // continues with the next key without changing count.
                    EagleLog.Write(ex.ToString(), EagleLog.LogEntryType.Exception);
                }
            }
            return count;
        }
        /// <summary>
        /// Checks the configuration flag but not the last-run stamp, so every call runs the
        /// takeover while the flag is on and rewrites the stamp.
        /// </summary>
        public static int RunTakeOverTasks()
        {
            return RunTakeOverTasks(false,true);
        }
    }
}
