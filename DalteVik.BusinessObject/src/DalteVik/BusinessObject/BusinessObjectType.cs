/*
 * Numbers that tag each kind of record. A record's FromString compares a parsed object's Type
 * against its own, so each value must stay fixed once data exists, and reusing a value would let
 * one kind load another kind's data.
 */
namespace DalteVik.BusinessObject
{
    public enum BusinessObjectType
    {
        /// <summary>
        /// Value 2 is not assigned. boTest, boTestCollection and boWindowsUpdateStatus use 1, 3 and
        /// 49.
        /// </summary>
        Invalid = 0,
        TestObject = 1,
        TestCollection = 3,
        SchedulerJob = 4,
        ClientStatus = 5,
        ClientStatusCollection = 6,
        ManagerClient = 7,
        ManagerClientCollection = 8,
        TaskDetail = 9,
        TaskDetailCollection = 10,
        TaskStatus = 11,
        TaskStatusCollection = 12,
        TaskStatusManagerCollection = 13,
        TaskList = 14,
        TaskListEntry = 15,
        TaskListSchedule = 16,
        TaskListState = 17,
        ParamAuthenticateWindows = 18,
        ParamGenericCommand = 19,
        ParamClientStatus = 20,
        ParamEagleInstall = 21,
        ParamTaskList = 22,
        ParamRobotInterface = 23,
        TaskListMessage = 24,
        ParamStorageSync = 25,
        ParamEagleGetOffline = 26,
        EConnectConfig = 27,
        ParamQueueSync = 28,
        NTermsEntry = 29,
        NTermsCollection = 30,
        ParamZetupInstall = 31,
        Incremental = 32,
        BeakLocalConfig = 33,
        LatestUpdates = 34,
        LatestUpdatesCollection = 35,
        Mothership = 36,
        ParamSecureAccessInstall = 37,
        Terminal = 38,
        TerminalCollection = 39,
        Connection = 40,
        ConnectionCollection = 41,
        ParamLaserCatPatch = 42,
        ParamTestPrint = 43,
        ParamCompassInstall = 44,
        ParamPEDSInstall = 45,
        ParamClientPatch = 46,
        ParamZZQueueSync = 47,
        ParamZZStatusSync = 48,
        WindowsUpdate = 49,
    }
}
