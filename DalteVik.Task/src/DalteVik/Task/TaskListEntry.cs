/*
 * Wraps one stored task-list record and works out, on each Refresh, what state it is in and
 * whether it should be started or stopped. The outcome is mostly written into the record's
 * CurrentState and PendingAction fields for other code to act on; a stuck queue-sync task instead
 * restarts the task service. Refresh asks TaskListThread whether the entry is running, then uses
 * IsEnabled, IsScheduled and GetNextRunDateTime for idle entries. GetNextRunDateTime signals "due"
 * with a time at or before now, often DateTime.MinValue, and "not due" with DateTime.MaxValue, and
 * it may rewrite LastRunDateTime.
 */
using System;
using System.Linq;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using DalteVik.Queue;

namespace DalteVik.Task
{
	public class TaskListEntry
	{
		/// <summary>
		/// The record every method reads and changes; GetBO returns this same reference, so changes
		/// made here are seen by whoever holds it.
		/// </summary>
		private boTaskListEntry _bo = null;
		private ITaskThread _task = null;

		public TaskListEntry(boTaskListEntry bo)
		{
			// A null TaskName makes the StartsWith calls below throw, so the constructor expects a
			// named record.
			_bo = bo;

			//Convert from old name to new name.
			if (_bo.TaskName.StartsWith("Task")) _bo.TaskName = _bo.TaskName.Substring(4);
			else if (_bo.TaskName.StartsWith("GenericCommandLine")) _bo.TaskName = "GenericCommand";

			// The rename runs first, so ResolveTask receives the record with its updated TaskName.
			_task = TaskList.ResolveTask(_bo);
		}

		public boTaskListEntry GetBO()
		{
			return _bo;
		}

		public void Refresh()
		{
			if (TaskListThread.IsRunning(_bo))
			{
				boTaskListSchedule sched = _bo.GetScheduleObject();
				// The age is negative when LastRunDateTime lies in the future, for example after
				// the clock is set back; that case is treated as stuck too.
				TimeSpan ts = DateTime.Now.Subtract(_bo.LastRunDateTime);
				// Example: with KillAfterValue 30 and a start 45 minutes ago, 45 > 30 and the task
				// is killed; at 20 minutes nothing happens.
				if(ts.TotalMinutes > sched.KillAfterValue || ts.TotalMinutes<0)
				{
					// The queue-sync task is not stopped on its own; the whole task service is
					// restarted instead.
					if (_bo.TaskName == TaskQueueSync.TaskName)
					{
						EagleLog.Write("Task (" + _bo.TaskName + ") appears to be stuck, restarting the Task Service.");
						ServiceStatus.RestartTaskService();
					}
					else
					{
						_bo.PendingAction = boTaskListEntry.PendingActionEnum.Stop;
						EagleLog.Write("Killing incomplete task (" + _bo.TaskName + ") after " + ts.TotalMinutes.ToString("0") + " minutes. TaskId: " + _bo.BusinessObjectDetail.InstanceId);
					}
				}
				// The state reads Running even when a stop was just requested; the stop request is
				// carried only by PendingAction.
				_bo.CurrentState = boTaskListEntry.CurrentStateEnum.Running;
				// A running entry that has been disabled, or is a Master entry on a machine that
				// is not the master, is asked to stop.
				if (!IsEnabled()) _bo.PendingAction = boTaskListEntry.PendingActionEnum.Stop;
			}
			else
			{
				if (IsEnabled())
				{
					// An idle entry left in Error is asked to start again straight away, without
					// consulting its schedule.
					if (_bo.CurrentState == boTaskListEntry.CurrentStateEnum.Error)
					{
						_bo.PendingAction = boTaskListEntry.PendingActionEnum.Start;
					}
					else
					{
						if (IsScheduled())
						{
							_bo.CurrentState = boTaskListEntry.CurrentStateEnum.Scheduled;
							DateTime nextRun = GetNextRunDateTime();

							// DateTime.MinValue always counts as due here and DateTime.MaxValue
							// never does.
							if (nextRun <= DateTime.Now)
							{
								EagleLog.Write("Scheduler sets the task " +  _bo.TaskName + " to start.", EagleLog.LogEntryType.Information);
								_bo.PendingAction = boTaskListEntry.PendingActionEnum.Start;
							}
						}
						else
						{
							_bo.CurrentState = boTaskListEntry.CurrentStateEnum.Ready;
						}
					}
				}
				else
				{
					_bo.CurrentState = boTaskListEntry.CurrentStateEnum.Disabled;
					// Disabling also clears any start or stop that was still pending.
					_bo.PendingAction = boTaskListEntry.PendingActionEnum.None;
				}
			}
		}

		/// <summary>
		/// Master entries count as enabled only when the stored client/manager config names this
		/// machine's client id as MasterId, and that config is loaded again on every call; other
		/// task types just use the Enabled flag.
		/// </summary>
		public bool IsEnabled()
		{
            //Require that the Client ID is the same as the Manager's Client ID
            if (_bo.TaskType == boTaskListEntry.TaskTypeEnum.Master)
            {
                boEConnectConfig config = new boEConnectConfig();
                config.Load(boEConnectConfig.ConfigTypeEnum.client.ToString(), boEConnectConfig.ConfigSubTypeEnum.manager.ToString());
                if (config.MasterId != PathHelper.GetClientId())
                {
                    return false;
                }
            }

			return _bo.Enabled;
		}

		/// <summary>
		/// RunOnce and RunEvery are always scheduled; RunOnStartup and RunAfterReboot are scheduled
		/// only until their first run unless Retry is set; any other type is unscheduled, which
		/// Refresh reports as Ready.
		/// </summary>
		public bool IsScheduled()
		{
			boTaskListSchedule sched = _bo.GetScheduleObject();
			switch (sched.ScheduleType)
			{
				case boTaskListSchedule.ScheduleTypeEnum.RunOnce:
				case boTaskListSchedule.ScheduleTypeEnum.RunEvery:
					return true;
				case boTaskListSchedule.ScheduleTypeEnum.RunOnStartup:
				case boTaskListSchedule.ScheduleTypeEnum.RunAfterReboot:
					//Don't run if already ran.
					if (_bo.LastRunDateTime.ToString() != DateTime.MinValue.ToString())
					{
						//Always retry.
						if (_bo.Retry) return true;
						return false;
					}
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns DateTime.MinValue or a past time when the task may start now, and
		/// DateTime.MaxValue when it may not; the result is only ever a "may run" answer, not a
		/// future time to wait for.
		/// </summary>
		public DateTime GetNextRunDateTime()
		{
			if (!IsScheduled())
			{
				return DateTime.MaxValue;
			}

			DateTime nextDateTime;
			boTaskListSchedule sched = _bo.GetScheduleObject();

			switch(sched.ScheduleType)
			{
				case boTaskListSchedule.ScheduleTypeEnum.RunAfterReboot:
					// Due only when the recorded original reboot time differs from the machine's
					// last reboot time and the start time has passed.
					if ( _bo.OriginalDateTime.ToString() != OperatingSystemHelper.LastRebootDateTime.ToString())
					{
						EagleLog.Write("RunAfterReboot, Original Reboot: " + _bo.OriginalDateTime.ToString("yyyy-MM-dd HH:mm:ss") + ", Last Reboot: " + OperatingSystemHelper.LastRebootDateTime.ToString("yyyy-MM-dd HH:mm:ss"));

						// The start time has passed when its date is earlier than today, or it is
						// today and its time of day is not later than now; example: start today
						// 08:00, now 09:15, so due.
						if (sched.StartTime.Date < DateTime.Now.Date || (sched.StartTime.Date == DateTime.Now.Date && sched.StartTime.TimeOfDay <= DateTime.Now.TimeOfDay))
						{
							return DateTime.MinValue; //Able to run
						}
					}
					return DateTime.MaxValue; //Can't run
				case boTaskListSchedule.ScheduleTypeEnum.RunOnce:
					// Blocks a second run on the calendar day of the last run; the two dates are
					// compared as text.
					if (_bo.LastRunDateTime.Date.ToString() != DateTime.Now.Date.ToString())
					{
						if (sched.StartTime.Date < DateTime.Now.Date || (sched.StartTime.Date == DateTime.Now.Date && sched.StartTime.TimeOfDay <= DateTime.Now.TimeOfDay))
						{
							return DateTime.MinValue; //Able to run
						}
					}
					return DateTime.MaxValue; //Can't run
				case boTaskListSchedule.ScheduleTypeEnum.RunEvery:
					// Before the start time's time of day, a RunEvery task is never due on any
					// day.
					if (DateTime.Now.TimeOfDay < sched.StartTime.TimeOfDay) return DateTime.MaxValue;

					// When day filtering is on, a day whose flag is off is never due.
					if (sched.RunOnDaysEnabled)
					{
						switch (DateTime.Today.DayOfWeek)
						{
							case DayOfWeek.Sunday: if (!sched.RunOnDaySunEnabled) return DateTime.MaxValue; break;
							case DayOfWeek.Monday: if (!sched.RunOnDayMonEnabled) return DateTime.MaxValue; break;
							case DayOfWeek.Tuesday: if (!sched.RunOnDayTueEnabled) return DateTime.MaxValue; break;
							case DayOfWeek.Wednesday: if (!sched.RunOnDayWedEnabled) return DateTime.MaxValue; break;
							case DayOfWeek.Thursday: if (!sched.RunOnDayThuEnabled) return DateTime.MaxValue; break;
							case DayOfWeek.Friday: if (!sched.RunOnDayFriEnabled) return DateTime.MaxValue; break;
							case DayOfWeek.Saturday: if (!sched.RunOnDaySatEnabled) return DateTime.MaxValue; break;
						}
					}

					if (sched.StopTimeEnabled)
					{
						// Once the stop time of day is reached, nothing more runs that day.
						if (sched.StopTime.TimeOfDay <= DateTime.Now.TimeOfDay) return DateTime.MaxValue;
					}

					// First run: DateTime.MinValue means due at once unless the branch below
					// pushes it later.
					if (_bo.LastRunDateTime.ToString() == DateTime.MinValue.ToString())
					{
						nextDateTime = DateTime.MinValue;

						//If the task was added today after the start time, start the task tomorrow.
						if (sched.DateAdded != DateTime.MinValue && sched.DateAdded > sched.StartTime)
						{
							nextDateTime = sched.StartTime;
							// Always adds whole days, whatever RunEveryInterval is; example: start
							// 08:00 on day D, added later, RunEveryValue 1, so next run is 08:00
							// on day D+1.
							nextDateTime = nextDateTime.AddDays(sched.RunEveryValue);
							nextDateTime = nextDateTime.Subtract(nextDateTime.TimeOfDay).Add(sched.StartTime.TimeOfDay);
						}
						else
						{
							// DateTime.MinValue has time 00:00, so this only moves it to the start
							// time on that earliest date, which is still far in the past and
							// therefore due.
							if (nextDateTime.TimeOfDay < sched.StartTime.TimeOfDay)
							{
								nextDateTime = nextDateTime.Date.Add(sched.StartTime.TimeOfDay);
							}
						}
					}
					else
					{
						//If last run was set to the max value (to prevent run) set it to now. This is to catch the case where
						//a repeating task gets disrupted over a midnight+ boundary
						if (_bo.LastRunDateTime.ToString() == DateTime.MaxValue.ToString())
						{
							// Writes back into the record, so the next interval is counted from a
							// day ago and the task becomes due again.
							_bo.LastRunDateTime = DateTime.Now.AddDays(-1);
						}

						switch(sched.RunEveryInterval)
						{
							case boTaskListSchedule.ScheduleIntervalEnum.Seconds:
								nextDateTime = _bo.LastRunDateTime.AddSeconds(sched.RunEveryValue);
								if (nextDateTime.TimeOfDay < sched.StartTime.TimeOfDay)
								{
									nextDateTime = nextDateTime.Date.Add(sched.StartTime.TimeOfDay);
								}
								break;
							case boTaskListSchedule.ScheduleIntervalEnum.Minutes:
								// Also drops the last run's seconds, so minute runs line up on
								// whole minutes.
								nextDateTime = _bo.LastRunDateTime.AddMinutes(sched.RunEveryValue).AddSeconds(-1 * _bo.LastRunDateTime.TimeOfDay.Seconds);
								if (nextDateTime.TimeOfDay < sched.StartTime.TimeOfDay)
								{
									nextDateTime = nextDateTime.Date.Add(sched.StartTime.TimeOfDay);
								}
								break;
							case boTaskListSchedule.ScheduleIntervalEnum.Hours:
								// Drops minutes and seconds too; example: last run 10:17:42, every
								// 2 hours, gives 12:17:42, then 12:00:00.
								nextDateTime = _bo.LastRunDateTime.AddHours(sched.RunEveryValue).AddMinutes(-1 * _bo.LastRunDateTime.TimeOfDay.Minutes).AddSeconds(-1 * _bo.LastRunDateTime.TimeOfDay.Seconds);
								// A result earlier in its day than the start time is moved to the
								// start time on that same date.
								if (nextDateTime.TimeOfDay < sched.StartTime.TimeOfDay)
								{
									nextDateTime = nextDateTime.Date.Add(sched.StartTime.TimeOfDay);
								}
								break;
							case boTaskListSchedule.ScheduleIntervalEnum.Days:
								// Date of the last run plus the interval, at the start time's time
								// of day; example: last run 14:05, every 1 day, start 06:00, so
								// 06:00 the next day.
								nextDateTime = _bo.LastRunDateTime.AddDays(sched.RunEveryValue).Subtract(_bo.LastRunDateTime.TimeOfDay).Add(sched.StartTime.TimeOfDay);
								break;
							case boTaskListSchedule.ScheduleIntervalEnum.Weeks:
								nextDateTime = _bo.LastRunDateTime.AddDays(sched.RunEveryValue * 7).Subtract(_bo.LastRunDateTime.TimeOfDay).Add(sched.StartTime.TimeOfDay);
								break;
							case boTaskListSchedule.ScheduleIntervalEnum.Months:
								nextDateTime = _bo.LastRunDateTime.AddMonths(sched.RunEveryValue).Subtract(_bo.LastRunDateTime.TimeOfDay).Add(sched.StartTime.TimeOfDay);
								break;
							case boTaskListSchedule.ScheduleIntervalEnum.Years:
								nextDateTime = _bo.LastRunDateTime.AddYears(sched.RunEveryValue).Subtract(_bo.LastRunDateTime.TimeOfDay).Add(sched.StartTime.TimeOfDay);
								break;
							default:
								nextDateTime = DateTime.MaxValue;
								break;
						}
					}

					// Also due when the last run lies in the future, so a clock set back does not
					// block the task.
					if (nextDateTime <= DateTime.Now || _bo.LastRunDateTime > DateTime.Now) //Also sets if last run in the future
					{
						if (sched.StartTime.Date < DateTime.Now.Date || (sched.StartTime.Date == DateTime.Now.Date && sched.StartTime.TimeOfDay <= DateTime.Now.TimeOfDay))
						{
							if (sched.RandomDelayEnabled)
							{
								// The delay counts from this run's due time (the start time for a first run)
								// and is drawn once for it: the same due time on this machine draws the same delay.
								DateTime due = nextDateTime > sched.StartTime ? nextDateTime : sched.StartTime;
								Random rnd = new Random(due.GetHashCode() ^ Environment.MachineName.GetHashCode());

								// Next returns 0 up to RandomDelayValue minus 1, so the delay is
								// that many whole minutes after the due time; a negative
								// RandomDelayValue makes Next throw.
								if (due.AddMinutes(rnd.Next(sched.RandomDelayValue)) <= DateTime.Now)
								{
									// The undelayed due time is returned, which is still at or
									// before now.
									return nextDateTime; //Able to run
								}
								return DateTime.MaxValue; //Can't run (random delay)
							}

							return nextDateTime; //Able to run
						}
						return DateTime.MaxValue; //Can't run
					}
					return DateTime.MaxValue; //Can't run (not yet)
				// Reached only after IsScheduled passed, so once the task has run this is only
				// evaluated when Retry is set.
				case boTaskListSchedule.ScheduleTypeEnum.RunOnStartup:
					if (_bo.LastRunDateTime.ToString() == DateTime.MinValue.ToString())
					{
						if (sched.StartTime.Date < DateTime.Now.Date || (sched.StartTime.Date == DateTime.Now.Date && sched.StartTime.TimeOfDay <= DateTime.Now.TimeOfDay))
						{
							return DateTime.MinValue; //Able to run
						}
						return DateTime.MaxValue; //Can't run
					}
					
					// A last run set to DateTime.MaxValue stops further runs here, unlike
					// RunEvery, which resets it.
					if (_bo.LastRunDateTime.ToString() == DateTime.MaxValue.ToString())
					{
						return DateTime.MaxValue; //Can't run
					}

					//Otherwise, it already ran, run it with the specified frequency
					switch (sched.RunEveryInterval)
					{
						case boTaskListSchedule.ScheduleIntervalEnum.Seconds:
							// Unlike RunEvery, the interval is added as is, with no alignment to
							// whole minutes or hours and no pull to the start time.
							nextDateTime = _bo.LastRunDateTime.AddSeconds(sched.RunEveryValue);
							break;
						case boTaskListSchedule.ScheduleIntervalEnum.Minutes:
							nextDateTime = _bo.LastRunDateTime.AddMinutes(sched.RunEveryValue);
							break;
						case boTaskListSchedule.ScheduleIntervalEnum.Hours:
							nextDateTime = _bo.LastRunDateTime.AddHours(sched.RunEveryValue);
							break;
						case boTaskListSchedule.ScheduleIntervalEnum.Days:
							nextDateTime = _bo.LastRunDateTime.AddDays(sched.RunEveryValue);
							break;
						case boTaskListSchedule.ScheduleIntervalEnum.Weeks:
							nextDateTime = _bo.LastRunDateTime.AddDays(sched.RunEveryValue * 7);
							break;
						case boTaskListSchedule.ScheduleIntervalEnum.Months:
							nextDateTime = _bo.LastRunDateTime.AddMonths(sched.RunEveryValue);
							break;
						case boTaskListSchedule.ScheduleIntervalEnum.Years:
							nextDateTime = _bo.LastRunDateTime.AddYears(sched.RunEveryValue);
							break;
						default:
							nextDateTime = DateTime.MaxValue;
							break;
					}

					// The same due and start-time checks as RunEvery, without a random delay.
					if (nextDateTime <= DateTime.Now || _bo.LastRunDateTime > DateTime.Now) //Also sets if last run in the future
					{
						if (sched.StartTime.Date < DateTime.Now.Date || (sched.StartTime.Date == DateTime.Now.Date && sched.StartTime.TimeOfDay <= DateTime.Now.TimeOfDay))
						{
							return nextDateTime; //Able to run
						}
						return DateTime.MaxValue; //Can't run
					}
					return DateTime.MaxValue; //Can't run (not yet)

				default:
					return DateTime.MaxValue;
			}
		}
	}
}
