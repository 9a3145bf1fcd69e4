/*
 * Holds pushed messages in one static list guarded by one lock, so every instance sees and changes
 * the same queue. ID and MsgBody are per-instance copies of the last peeked item. A reader calls
 * PopupMsg to copy the head item, then calls SetMsgStatus with Read and that ID to drop it. Until
 * that call, each PopupMsg returns the same item again.
 */
using System;
using System.Collections.Generic;

namespace PdfSigner
{
    /// <summary>
    /// 推送消息队列。消息服务器收到的消息由 PushMsg 入队，定时器用 PopupMsg 取出最早的未读消息显示，
    /// 显示后用 SetMsgStatus 标记已读，已读消息移出队列。队列为进程内共享，各实例看到同一队列。
    /// </summary>
    public class MessageQueueManager
    {
        public enum MsgStatus
        {
            UnRead = 0,
            Read = 1,
        }

        private class MsgItem
        {
            public string ID;
            public string Body;
        }

        private static readonly List<MsgItem> m_MsgQueue = new List<MsgItem>();
        private static readonly object m_QueueLock = new object();

        private string m_strID;
        private string m_strMsgBody;

        /// <summary>
        /// PopupMsg 取出的消息编号
        /// </summary>
        public string ID
        {
            get { return m_strID; }
        }

        /// <summary>
        /// PopupMsg 取出的消息内容
        /// </summary>
        public string MsgBody
        {
            get { return m_strMsgBody; }
        }

        public void PushMsg(string body)
        {
            lock (m_QueueLock)
            {
                MsgItem item = new MsgItem();
                // Each message gets a fresh GUID written as 32 hex digits without hyphens, so
                // equal bodies still get distinct IDs.
                item.ID = Guid.NewGuid().ToString("N");
                item.Body = body;
                m_MsgQueue.Add(item);
            }
        }

        /// <summary>
        /// 取最早的未读消息到 ID/MsgBody，有则返回 1，没有返回 0。取出后在标记已读前仍留在队列中
        /// (队列中只有未读消息)。
        /// </summary>
        public int PopupMsg()
        {
            lock (m_QueueLock)
            {
                if (m_MsgQueue.Count > 0)
                {
                    m_strID = m_MsgQueue[0].ID;
                    m_strMsgBody = m_MsgQueue[0].Body;
                    return 1;
                }
            }
            // These are cleared outside the lock because they belong to this instance, and the
            // lock guards only the shared list.
            m_strID = null;
            m_strMsgBody = null;
            return 0;
        }

        public void SetMsgStatus(MsgStatus status, string id)
        {
            lock (m_QueueLock)
            {
                // Only Read removes anything; UnRead, or an id that is not in the list, leaves the
                // queue unchanged.
                if (status == MsgStatus.Read)
                    m_MsgQueue.RemoveAll(m => m.ID == id);
            }
        }
    }
}
