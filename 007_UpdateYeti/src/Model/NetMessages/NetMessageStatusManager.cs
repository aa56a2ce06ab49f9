/*
 * Tracks server requests through static lists. Add puts a status in the waiting list.
 * ResponseReceived or ResponseFailed takes it out of waiting, files it under finished or failed,
 * and then marks it processed through ResponseProcessed. Two events report the counts:
 * OpenRequestsChanged carries the waiting count, and SumOfRequestsChanged carries waiting plus
 * processed. ClearQueues empties every list and reports zero open requests.
 */
using System;
using System.Collections.Generic;
using AlbeLix.Tools.Application.Static;
using UpdateYeti.Model.Delegates;

namespace UpdateYeti.Model.NetMessages
{
    public static class NetMessageStatusManager
    {
        internal static event NumberOfOpenServerRequestsChanged OpenRequestsChanged;

        private static void InvokeOpenRequestsChanged(int number)
        {
            // Copying the delegate to a local means an unsubscribe that happens between the null
            // check and the call cannot leave a null handler to invoke.
            NumberOfOpenServerRequestsChanged handler = OpenRequestsChanged;
            handler?.Invoke(number);
        }

        internal static event NumberOfOpenServerRequestsChanged SumOfRequestsChanged;

        internal static void InvokeSumOfRequestsChanged(int number)
        {
            NumberOfOpenServerRequestsChanged handler = SumOfRequestsChanged;
            handler?.Invoke(number);
        }

        /// <summary>
        /// Membership checks use Contains, and NetMessageStatus does not override Equals, so
        /// entries match by reference.
        /// </summary>
        private static readonly List<NetMessageStatus> WaitingList = new List<NetMessageStatus>();
        private static readonly List<NetMessageStatus> FinishedList = new List<NetMessageStatus>();
        private static readonly List<NetMessageStatus> FailedList = new List<NetMessageStatus>();
        private static readonly List<NetMessageStatus> ProcessedList = new List<NetMessageStatus>();

        public static void ClearQueues()
        {
            // The clear is tried up to four times (i = 0 to 3). Each failure except the last waits
            // 250 ms before the next try, and the last failure is logged. The events below fire
            // whether or not clearing succeeded.
            for (int i = 0; i <=3; i++)
            {
                try
                {
                    WaitingList.Clear();
                    FinishedList.Clear();
                    FailedList.Clear();
                    ProcessedList.Clear();
                } catch(Exception ex)
                {
                    if (i < 3)
                    {
                        System.Threading.Thread.Sleep(250);
                    }
                    else
                    {
                        Logger.Log(ex);
                    }
                    continue;
                }
                break;
            }
            InvokeOpenRequestsChanged(0);
            CalculateSumOfRequests();
        }

        public static void Add(NetMessageStatus messageStatusObject)
        {
            if (messageStatusObject == null) { return; }
            // A status that is already waiting is ignored, and no event is raised for it.
            if (WaitingList.Contains(messageStatusObject)) { return; }
            WaitingList.Add(messageStatusObject);
            InvokeOpenRequestsChanged(WaitingList.Count);
            PrintStatistics();
            CalculateSumOfRequests();
        }

        private static void PrintStatistics()
        {
        }

        public static void ResponseReceived(NetMessageStatus messageStatusObject)
        {
            if (messageStatusObject == null) { return; }
            // Events fire only when the status was actually waiting. A status that was never added
            // still lands in the finished and processed lists.
            if (WaitingList.Contains(messageStatusObject))
            {
                WaitingList.Remove(messageStatusObject);
                InvokeOpenRequestsChanged(WaitingList.Count);
            }
            if (!FinishedList.Contains(messageStatusObject)) FinishedList.Add(messageStatusObject);
            PrintStatistics();
            ResponseProcessed(messageStatusObject);
        }

        public static void ResponseFailed(NetMessageStatus messageStatusObject, Exception ex)
        {
            if (messageStatusObject == null) { return; }
            Logger.Log("Server Response failed:");
            Logger.Log("Exception: " + ex + " : " + ex.StackTrace);
            Logger.Log("Sent Message: " + messageStatusObject.MessageText);
            if (WaitingList.Contains(messageStatusObject))
            {
                WaitingList.Remove(messageStatusObject);
                InvokeOpenRequestsChanged(WaitingList.Count);
            }
            if (!FailedList.Contains(messageStatusObject)) FailedList.Add(messageStatusObject);
            PrintStatistics();
            ResponseProcessed(messageStatusObject);
        }

        /// <summary>
        /// The sum counts waiting plus processed only; finished and failed are not counted. For
        /// example, 3 adds and 1 received response give waiting 2 + processed 1 = 3.
        /// </summary>
        private static void CalculateSumOfRequests()
        {
            InvokeSumOfRequestsChanged(WaitingList.Count + ProcessedList.Count);
        }

        public static void ResponseProcessed(NetMessageStatus status)
        {
            // Duplicates are skipped, and the sum is recomputed and raised on every call.
            if (!ProcessedList.Contains(status)) ProcessedList.Add(status);
            CalculateSumOfRequests();
        }
    }
}
