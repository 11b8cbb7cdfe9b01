/*
 * Parses a command naming a message store and an action, moves a per-store selection index over
 * that store's receive folder sorted newest first, and writes the selected message's sender,
 * subject, body and counts under Software\ThrottleLauncher\Messaging\<store> in the local machine
 * registry. SendMessage parses the command and passes it to handler, which can also open, mark
 * read or reply to the selected message. The first time handler finds a store, it subscribes to
 * that store's mail events, and those events call handler again with Update so the registry stays
 * current. Init must run first, because handler uses the MAPI object it creates.
 */
using System;
using System.Diagnostics;
using System.Text;      //For StringBuilder
//For ThrottleLauncher
using ThrottleLauncher.PluginFrameWork;

namespace M2RWDll
{
    public class M2RWListener : ActionPlugin
    {
        /// <summary>
        /// Parsed by name without regard to case. Refresh and Exit have no case of their own in
        /// handler, so they reset the selection to the first message.
        /// </summary>
        public enum Actions
        {
            Next,
            Previous,
            Refresh,
            Details,
            Reply,
            Read,
            Update,
            Exit = 99
        }
        /// <summary>
        /// Keys are store names from ToString, and the value repeats the key. The entry stops a
        /// store's event handlers from being attached twice, and it lasts only as long as this
        /// listener instance.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> registered =
            new System.Collections.Generic.Dictionary<string, string>();
        private MAPIdotnet.MAPI mapi = null;

        /// <summary>
        /// The arguments are ignored; only the MAPI session is created.
        /// </summary>
        public void Init(System.Collections.Generic.Dictionary<string, string> arguments)
        {
            mapi = new MAPIdotnet.MAPI();
        }
        public void SendMessage(System.Collections.Generic.Dictionary<string, string> arguments)
        {
            // The action is the last space-separated word and everything before it is the store
            // name, so "My Mail Next" gives store "My Mail" and action Next. Input with no space
            // makes Substring(0, -1) throw, and an unknown action makes Enum.Parse throw; neither
            // is caught here.
            String par = arguments["parameters"].Trim();
            int i = par.LastIndexOf(' ');
            String actionStr = par.Substring(i + 1).Trim();
            String storeStr = par.Substring(0, i).Trim();
            Actions action = (Actions)(Enum.Parse(typeof(Actions), actionStr, true));
            handler(action, storeStr);
        }

        private void handler(Actions action, String target)
        {
            try
            {
                MAPIdotnet.IMAPIMsgStore[] stores = mapi.MessageStores;
                System.Collections.Generic.Dictionary<String, MAPIdotnet.IMAPIFolder> folders =
                    new System.Collections.Generic.Dictionary<string, MAPIdotnet.IMAPIFolder>();
                // If Software\ThrottleLauncher does not exist, OpenSubKey returns null and the
                // next line throws, which the outer catch swallows, so the call does nothing.
                Microsoft.Win32.RegistryKey key =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\ThrottleLauncher", true);
                Microsoft.Win32.RegistryKey key2 = key.CreateSubKey(@"Messaging\" + target);
                key.Close();
                Object curr = key2.GetValue("Selected");
                // The selection is 1-based and defaults to the first (newest) message when nothing
                // has been stored yet.
                int selected = 1;
                if (curr != null) selected = int.Parse(curr.ToString());

                bool details = false;
                bool read = false;
                switch (action)
                {
                    case Actions.Next:
                        // There is no upper bound here; the index is clamped to the message count
                        // once the folder has been read.
                        ++selected;
                        break;
                    case Actions.Previous:
                        --selected;
                        if (selected <= 0) selected = 1;
                        break;
                    case Actions.Details:
                        details = true;
                        break;
                    case Actions.Reply:
                        details = true;
                        break;
                    case Actions.Read:
                        read = true;
                        break;
                    case Actions.Update:
                        break;
                    // Refresh and Exit land here.
                    default:
                        selected = 1;
                        break;
                }
                MAPIdotnet.IMAPIMessage msg = null;
                MAPIdotnet.IMAPIMsgStore store = null;
                // The loop stops at the first store whose name equals the target. Stores that do
                // not match are set back to null, so after the loop store is null only when no
                // store matched.
                for (int i = 0; i < stores.Length && store == null; ++i)
                {
                    store = stores[i];
                    String s = store.ToString();
                    MAPIdotnet.IMAPIFolder folder = store.ReceiveFolder.OpenFolder();
                    if (folder != null && s == target)
                    {
                        // See if already registered
                        if (!registered.ContainsKey(store.ToString()))
                        {
                            // Register message notification
                            registered[store.ToString()] = store.ToString();
                            store.EventNotifyMask =
                                MAPIdotnet.EEventMask.fnevNewMail |
                                MAPIdotnet.EEventMask.fnevObjectCreated |
                                MAPIdotnet.EEventMask.fnevObjectMoved |
                                MAPIdotnet.EEventMask.fnevObjectCopied;
                            store.MessageEvent +=
                                new MAPIdotnet.MessageEventHandler(store_MessageEvent);
                            store.NewMessage +=
                                new MAPIdotnet.NewMessageEventHandler(store_NewMessage);
                        }
                        try
                        {
                            folders.Add(s, folder);
                            folder.SortMessagesByDeliveryTime(MAPIdotnet.TableSortOrder.SortDescend);
                            // Fetches every message in the folder, newest first, because of the
                            // sort on the previous line.
                            MAPIdotnet.IMAPIMessage[] msgs =
                                folder.GetNextMessages(folder.NumSubItems);

                            // With selected 5 and three messages, selected becomes 3 and msg is
                            // msgs[2]. With an empty folder, selected becomes 0, msg stays null
                            // and 0 is stored.
                            if (selected > msgs.Length) selected = msgs.Length;
                            msg = selected > 0 ? msgs[selected - 1] : null;
                            if (msg == null) selected = 0;
                            // Save to registry
                            if (!details)
                            {
                                // Details and Reply skip this block, so the displayed fields keep
                                // the values from the last display action. The Read value is
                                // stored as the string "True" or "False".
                                key2.SetValue("Current", s);
                                key2.SetValue("Read", (msg != null && (msg.Flags & MAPIdotnet.EMessageFlags.MSGFLAG_READ) == MAPIdotnet.EMessageFlags.MSGFLAG_READ).ToString());
                                key2.SetValue("Selected", selected.ToString());
                                key2.SetValue("Total", msgs.Length.ToString());
                                if (msg != null)
                                {
                                    key2.SetValue("Sender", msg.Sender.Name);
                                    key2.SetValue("Subject", msg.Subject);
                                    if (msg.Body != null)
                                    {
                                        key2.SetValue("Body", msg.Body);
                                    }
                                    else
                                    {
                                        key2.SetValue("Body", "");
                                    }
                                }
                                else
                                {
                                    key2.SetValue("Sender", "");
                                    key2.SetValue("Subject", "");
                                    key2.SetValue("Body", "");
                                }
                                // Released on the display path; Read, like Details and Reply,
                                // still needs msg after the loop.
                                if (msg != null && !read) msg.Dispose();
                            }
                            // Opening or replying counts as reading, so Read is forced to True
                            // ahead of the flag change made after the loop. For the Read action,
                            // this overwrites the value written above.
                            if ((details || read) && msg != null)
                            {
                                key2.SetValue("Read", true.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        store = null;
                    }
                }
                key2.Close();
                // Runs only when a matching store yielded a message, and only after the registry
                // key has been closed.
                if ((details || read) && msg != null)
                {
                    msg.Flags |= MAPIdotnet.EMessageFlags.MSGFLAG_READ;
                    switch (action)
                    {
                        case Actions.Details:
                            {
                                if (store != null)
                                {
                                    // Shows the message using MAPI's own viewer.
                                    mapi.DisplayMessage(msg.MessageID);
                                }
                                msg.Dispose();
                            }
                            break;
                        case Actions.Read:
                            msg.Dispose();
                            break;
                        case Actions.Reply:
                            {
                                // Starts \windows\tmail.exe addressed to the sender on the account
                                // that holds the message. Double quotes are removed so that the
                                // names cannot break the quoted arguments.
                                Process.Start("\\windows\\tmail.exe",
                                    "-service \"" + ((MAPIdotnet.IMAPIProp)msg.MessageID.ParentStore).DisplayName.Replace("\"", "") + "\""
                                    + " -to \"" + msg.Sender.AsPOOM().Address.Replace("\"", "") + "\"");
                                msg.Dispose();
                            }
                            break;
                    }
                }

            }
            catch (Exception e)
            {
            }
		}

        /// <summary>
        /// Update keeps the stored index. Because the list is sorted newest first, the same index
        /// can point to a different message after new mail arrives.
        /// </summary>
        void store_NewMessage(MAPIdotnet.IMAPIMessageID newMessageID, MAPIdotnet.EMessageFlags flags)
        {
            if (registered.ContainsKey(newMessageID.ParentStore.ToString()))
                handler(Actions.Update, newMessageID.ParentStore.ToString());
        }

        /// <summary>
        /// A move or copy can involve two stores, so both are refreshed when registered, and
        /// handler may run twice. Exceptions are swallowed so that none escape from the event
        /// callback.
        /// </summary>
        void store_MessageEvent(MAPIdotnet.IMAPIMessageID newMessageID, MAPIdotnet.IMAPIMessageID oldMessageID, MAPIdotnet.EEventMask messageFlags)
        {
            try
            {
                if (registered.ContainsKey(oldMessageID.ParentStore.ToString()))
                    handler(Actions.Update, oldMessageID.ParentStore.ToString());
                if (registered.ContainsKey(newMessageID.ParentStore.ToString()))
                    handler(Actions.Update, newMessageID.ParentStore.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
