/*
 * Builds the messages that carry a task-list entry, saved as text, together with an action name
 * and a status string. Every CreateMessage overload ends in the four-argument one, which makes a
 * new enabled entry and tags it "Create"; the string constructor rebuilds a message from its text
 * form, as TaskQueueSync does with queue bodies.
 */
using System;
using DalteVik.BusinessObject;
using DalteVik.Task;

namespace DalteVik.Task
{
	public class TaskListMessage
	{
		private boTaskListMessage _bo = null;

		public static TaskListMessage CreateMessage(boTaskListEntry boTaskListEntry)
		{
			// Copies only name, parameters, schedule and type; other fields of the given entry,
			// such as Enabled, are not carried over.
			return CreateMessage(boTaskListEntry.TaskName, boTaskListEntry.ParameterObjectString, boTaskListEntry.GetScheduleObject(), boTaskListEntry.TaskType);
		}

		public static TaskListMessage CreateMessage(string TaskName, string ParameterObjectString, boTaskListEntry.TaskTypeEnum TaskType)
		{
			// The new entry gets a null schedule object.
			return CreateMessage(TaskName, ParameterObjectString, null, TaskType);
		}

		public static TaskListMessage CreateMessage(string TaskName, string ParameterObjectString, boTaskListSchedule ScheduleObject, boTaskListEntry.TaskTypeEnum TaskType)
		{
			boTaskListEntry bo = new boTaskListEntry();
			bo.TaskName = TaskName;
			bo.Enabled = true;
			bo.SetScheduleObject(ScheduleObject);
			bo.ParameterObjectString = ParameterObjectString;
			bo.TaskType = TaskType;
			return new TaskListMessage(bo, "Create");
		} 


		public TaskListMessage(string boTaskListMessageString)
		{
			_bo = new boTaskListMessage();
			_bo.FromString(boTaskListMessageString);
		}

		public TaskListMessage(boTaskListEntry boTaskListEntry, string Action)
		{
			_bo = new boTaskListMessage();
			// The entry is captured as a string here, so later changes to that entry do not reach
			// this message.
			_bo.TaskListEntryString = boTaskListEntry.ToString();
			_bo.Action = Action;
			_bo.StatusString = boTaskListEntry.StatusString;
		}

		public boTaskListMessage GetBO()
		{
			return _bo;
		}

		public override string ToString()
		{
			return _bo.ToString();
		}

	}
}
