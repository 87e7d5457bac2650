/*
 * Tests persistence of the business objects through xUnit. A task list is saved to a folder keyed
 * by a fresh GUID, loaded back and compared with the original through its XML. FromString is
 * checked to refuse XML written by another type. An XML element that is not an item is checked to
 * be skipped while a null value stays null.
 */
using System;
using System.IO;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using Xunit;

namespace BackEnd.Tests
{
    public class BusinessObjectTests
    {
        [Fact]
        public void TaskListIsSavedUnderTheDataFolderAndLoadedBackEqual()
        {
            // A new GUID per run gives each run its own folder under the client data folder, which
            // DeleteClientId removes at the end.
            string bucket = "client-" + Guid.NewGuid();
            boTaskList list = new boTaskList();
            boTaskListEntry first = new boTaskListEntry { TaskName = "Reboot", TaskType = boTaskListEntry.TaskTypeEnum.User, Enabled = true };
            boTaskListSchedule schedule = new boTaskListSchedule { ScheduleType = boTaskListSchedule.ScheduleTypeEnum.RunEvery, RunEveryValue = 30, RunEveryInterval = boTaskListSchedule.ScheduleIntervalEnum.Minutes };
            first.SetScheduleObject(schedule);
            first.LastRunDateTime = new DateTime(2026, 12, 1, 4, 45, 0);
            list.Add(first);
            list.Add(new boTaskListEntry { TaskName = "Offline Incremental", TaskType = boTaskListEntry.TaskTypeEnum.Disabled });
            Assert.True(list.Save("client", bucket));
            Assert.True(File.Exists(Path.Combine(PathHelper.GetProductSubFolderPath("client"), bucket, "boTaskList.xml")));

            boTaskList loaded = new boTaskList();
            Assert.True(loaded.Load("client", bucket));
            // ToString gives the serialized XML, so any field lost in the save and load makes the
            // two strings differ.
            Assert.Equal(list.ToString(), loaded.ToString());
            // Looking the entry up by InstanceId shows that the id survives the round trip.
            boTaskListEntry back = loaded.Get(first.BusinessObjectDetail.InstanceId);
            Assert.Equal(new DateTime(2026, 12, 1, 4, 45, 0), back.LastRunDateTime);
            Assert.Equal(30, back.GetScheduleObject().RunEveryValue);
            Assert.Equal(boTaskListSchedule.ScheduleIntervalEnum.Minutes, back.GetScheduleObject().RunEveryInterval);
            PathHelper.DeleteClientId(bucket);
        }

        [Fact]
        public void FromStringRefusesTheXmlOfAnotherType()
        {
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Reboot" };
            // The XML of an entry must be refused by a list but accepted by an entry; the third
            // call checks two parameter types the same way.
            Assert.False(new boTaskList().FromString(entry.ToString()));
            Assert.True(new boTaskListEntry().FromString(entry.ToString()));
            Assert.False(new boParamRobotInterface().FromString(new boParamClientStatus().ToString()));
        }

        [Fact]
        public void AnElementThatIsNoItemIsPassedOverAndANullValueComesBackNull()
        {
            boTaskListEntry entry = new boTaskListEntry { TaskName = "Reboot", StatusString = null, CustomAction = "kept" };
            string xml = entry.ToString();
            int item = xml.IndexOf("<item>");
            // A foreign element is inserted just before the first item element.
            string changed = xml.Substring(0, item) + "<note>not an item</note>" + xml.Substring(item);
            boTaskListEntry back = new boTaskListEntry();
            // The read runs as a task with a ten-second wait, so a read that loops on the foreign
            // element fails the test instead of hanging it.
            System.Threading.Tasks.Task<bool> read = System.Threading.Tasks.Task.Run(() => back.FromString(changed));
            Assert.True(read.Wait(10000), "the read did not end");
            Assert.True(read.Result);
            Assert.Equal("Reboot", back.TaskName);
            Assert.Equal("kept", back.CustomAction);
            // StatusString was written as null and must come back null, not as an empty string.
            Assert.Null(back.StatusString);
        }
    }
}
