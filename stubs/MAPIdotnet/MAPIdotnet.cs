// Stand-in for MAPIdotnet, the device's mail and SMS stores. Stores, messages and read flags come
// from an XML file ($MAPI_STORE, default mapi.xml in the launcher folder); a changed read flag is
// written back to it. DisplayMessage shows the message in a message box. No events fire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace MAPIdotnet
{
    [Flags]
    public enum EEventMask
    {
        fnevNewMail = 0x2,
        fnevObjectCreated = 0x4,
        fnevObjectMoved = 0x20,
        fnevObjectCopied = 0x40
    }

    [Flags]
    public enum EMessageFlags
    {
        MSGFLAG_READ = 0x1
    }

    public enum TableSortOrder
    {
        SortDescend = 1
    }

    public delegate void MessageEventHandler(IMAPIMessageID newMessageID, IMAPIMessageID oldMessageID, EEventMask messageFlags);
    public delegate void NewMessageEventHandler(IMAPIMessageID newMessageID, EMessageFlags flags);

    public interface IMAPIProp
    {
        string DisplayName { get; }
    }

    public interface IMAPIMsgStore
    {
        MAPIFolderID ReceiveFolder { get; }
        EEventMask EventNotifyMask { set; }
        event MessageEventHandler MessageEvent;
        event NewMessageEventHandler NewMessage;
    }

    public interface IMAPIFolder
    {
        int NumSubItems { get; }
        void SortMessagesByDeliveryTime(TableSortOrder order);
        IMAPIMessage[] GetNextMessages(int count);
    }

    public interface IMAPIMessageID
    {
        IMAPIMsgStore ParentStore { get; }
    }

    public interface IMAPIMessage : IDisposable
    {
        IMAPIMessageID MessageID { get; }
        EMessageFlags Flags { get; set; }
        MAPIContact Sender { get; }
        string Subject { get; }
        string Body { get; }
    }

    public class MAPI
    {
        private string path;

        public MAPI()
        {
            path = Environment.GetEnvironmentVariable("MAPI_STORE");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(MAPI).Assembly.Location), "mapi.xml");
            }
        }

        // Read afresh on every call, so each call sees the file as it is now.
        public IMAPIMsgStore[] MessageStores
        {
            get
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(path);
                List<IMAPIMsgStore> stores = new List<IMAPIMsgStore>();
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("store"))
                {
                    stores.Add(new MsgStore(path, e));
                }
                return stores.ToArray();
            }
        }

        public void DisplayMessage(IMAPIMessageID id)
        {
            MessageID mid = (MessageID)id;
            MessageBox.Show("From: " + mid.Element.GetAttribute("sender") + "\n"
                + "Subject: " + mid.Element.GetAttribute("subject") + "\n\n"
                + mid.Element.InnerText, ((IMAPIProp)mid.ParentStore).DisplayName);
        }
    }

    internal class MsgStore : IMAPIMsgStore, IMAPIProp
    {
        internal string FilePath;
        internal XmlElement Element;

        internal MsgStore(string path, XmlElement element)
        {
            FilePath = path;
            Element = element;
        }

        public string DisplayName
        {
            get { return Element.GetAttribute("name"); }
        }

        public MAPIFolderID ReceiveFolder
        {
            get { return new MAPIFolderID(this); }
        }

        // No events fire here, so the mask changes nothing.
        public EEventMask EventNotifyMask
        {
            set { }
        }

        public event MessageEventHandler MessageEvent;
        public event NewMessageEventHandler NewMessage;

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class MAPIFolderID
    {
        private MsgStore store;

        internal MAPIFolderID(MsgStore store)
        {
            this.store = store;
        }

        public IMAPIFolder OpenFolder()
        {
            return new Folder(store);
        }
    }

    // The store's messages in file order until sorted; GetNextMessages reads on from a cursor.
    internal class Folder : IMAPIFolder
    {
        private MsgStore store;
        private List<XmlElement> messages = new List<XmlElement>();
        private int position = 0;

        internal Folder(MsgStore store)
        {
            this.store = store;
            foreach (XmlElement e in store.Element.SelectNodes("message"))
            {
                messages.Add(e);
            }
        }

        public int NumSubItems
        {
            get { return messages.Count; }
        }

        public void SortMessagesByDeliveryTime(TableSortOrder order)
        {
            // SortDescend is the only order: newest first.
            messages = messages.OrderByDescending(e => Time(e)).ToList();
            position = 0;
        }

        public IMAPIMessage[] GetNextMessages(int count)
        {
            List<IMAPIMessage> result = new List<IMAPIMessage>();
            while (result.Count < count && position < messages.Count)
            {
                result.Add(new Message(new MessageID(store, messages[position])));
                ++position;
            }
            return result.ToArray();
        }

        private static DateTime Time(XmlElement e)
        {
            return XmlConvert.ToDateTime(e.GetAttribute("time"), XmlDateTimeSerializationMode.Unspecified);
        }
    }

    internal class MessageID : IMAPIMessageID
    {
        private MsgStore store;
        internal XmlElement Element;

        internal MessageID(MsgStore store, XmlElement element)
        {
            this.store = store;
            Element = element;
        }

        public IMAPIMsgStore ParentStore
        {
            get { return store; }
        }
    }

    internal class Message : IMAPIMessage
    {
        private MessageID id;

        internal Message(MessageID id)
        {
            this.id = id;
        }

        public IMAPIMessageID MessageID
        {
            get { return id; }
        }

        // Only the read flag is kept; setting it writes the file back.
        public EMessageFlags Flags
        {
            get { return id.Element.GetAttribute("read") == "true" ? EMessageFlags.MSGFLAG_READ : 0; }
            set
            {
                id.Element.SetAttribute("read", (value & EMessageFlags.MSGFLAG_READ) != 0 ? "true" : "false");
                id.Element.OwnerDocument.Save(((MsgStore)id.ParentStore).FilePath);
            }
        }

        public MAPIContact Sender
        {
            get { return new MAPIContact(id.Element.GetAttribute("sender"), id.Element.GetAttribute("address")); }
        }

        public string Subject
        {
            get { return id.Element.GetAttribute("subject"); }
        }

        public string Body
        {
            get { return id.Element.InnerText; }
        }

        // Releases the message, which can then no longer be read or changed.
        public void Dispose()
        {
            id = null;
        }
    }

    public class MAPIContact
    {
        private string name;
        private string address;

        internal MAPIContact(string name, string address)
        {
            this.name = name;
            this.address = address;
        }

        public string Name
        {
            get { return name; }
        }

        public POOMAddress AsPOOM()
        {
            return new POOMAddress(address);
        }
    }

    public class POOMAddress
    {
        private string address;

        internal POOMAddress(string address)
        {
            this.address = address;
        }

        public string Address
        {
            get { return address; }
        }
    }
}
