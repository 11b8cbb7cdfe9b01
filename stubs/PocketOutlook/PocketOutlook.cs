// Stand-in for Microsoft.WindowsMobile.PocketOutlook, the device's contacts and calendar.
// Contacts and appointments come from an XML file: $PIM_STORE, default pim.xml in the launcher
// folder (the folder of this assembly). The file is read again at every enumeration.
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class OutlookSession : IDisposable
    {
        private ContactFolder contacts = new ContactFolder();
        private AppointmentFolder appointments = new AppointmentFolder();

        public ContactFolder Contacts
        {
            get { return contacts; }
        }

        public AppointmentFolder Appointments
        {
            get { return appointments; }
        }

        /// <summary>
        /// Does nothing in this stub. On the device, OutlookSession.Dispose ends the session with
        /// the contacts and calendar store.
        /// </summary>
        public void Dispose()
        {
        }
    }

    // Finds and reads the store file.
    internal static class PimStore
    {
        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PIM_STORE");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetDirectoryName(typeof(PimStore).Assembly.Location), "pim.xml");
                }
                return path;
            }
        }

        public static XmlNodeList Read(string element)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FilePath);
            return doc.DocumentElement.SelectNodes(element);
        }
    }

    public class ItemId
    {
        private int id;

        internal ItemId(int id)
        {
            this.id = id;
        }

        public override bool Equals(object o)
        {
            return o is ItemId && ((ItemId)o).id == id;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public static bool operator ==(ItemId a, ItemId b)
        {
            return object.Equals(a, b);
        }

        public static bool operator !=(ItemId a, ItemId b)
        {
            return !object.Equals(a, b);
        }

        public override string ToString()
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }

    public enum ContactProperty
    {
        AllPhone
    }

    public class ContactFolder
    {
        private ContactCollection items = new ContactCollection();

        public ContactCollection Items
        {
            get { return items; }
        }
    }

    public class ContactCollection : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            foreach (XmlElement e in PimStore.Read("contact"))
            {
                yield return new Contact(e);
            }
        }
    }

    public class Contact
    {
        private ItemId itemId;
        private string firstName, lastName, nickname, email, mobile, home, business, picture;

        // Missing attributes read as "".
        internal Contact(XmlElement e)
        {
            itemId = new ItemId(int.Parse(e.GetAttribute("id"), CultureInfo.InvariantCulture));
            firstName = e.GetAttribute("firstname");
            lastName = e.GetAttribute("lastname");
            nickname = e.GetAttribute("nickname");
            email = e.GetAttribute("email");
            mobile = e.GetAttribute("mobile");
            home = e.GetAttribute("home");
            business = e.GetAttribute("business");
            picture = e.GetAttribute("picture");
        }

        public ItemId ItemId { get { return itemId; } }
        public string FirstName { get { return firstName; } }
        public string LastName { get { return lastName; } }
        public string Nickname { get { return nickname; } }
        public string Email1Address { get { return email; } }
        public string MobileTelephoneNumber { get { return mobile; } }
        public string HomeTelephoneNumber { get { return home; } }
        public string BusinessTelephoneNumber { get { return business; } }

        // A new image each time (the caller disposes it); null when the contact has none.
        public Image Picture
        {
            get
            {
                if (picture.Length == 0)
                {
                    return null;
                }
                return new Bitmap(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PimStore.FilePath)), picture));
            }
        }

        public override string ToString()
        {
            return (firstName + " " + lastName).Trim();
        }

        // A small form with the contact's fields.
        public void ShowDialog()
        {
            Form f = new Form();
            f.Text = ToString();
            f.ClientSize = new Size(240, 200);
            Label l = new Label();
            l.Dock = DockStyle.Fill;
            l.Text = "Name: " + ToString() + "\n"
                + "Nickname: " + nickname + "\n"
                + "Work: " + business + "\n"
                + "Mobile: " + mobile + "\n"
                + "Home: " + home + "\n"
                + "E-mail: " + email;
            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Bottom;
            ok.DialogResult = DialogResult.OK;
            f.Controls.Add(l);
            f.Controls.Add(ok);
            f.AcceptButton = ok;
            f.ShowDialog();
            f.Dispose();
        }
    }

    public class AppointmentFolder
    {
        private AppointmentCollection items = new AppointmentCollection(DateTime.MinValue, DateTime.MaxValue);

        public AppointmentCollection Items
        {
            get { return items; }
        }
    }

    public class AppointmentCollection : IEnumerable
    {
        private DateTime from, to;

        internal AppointmentCollection(DateTime from, DateTime to)
        {
            this.from = from;
            this.to = to;
        }

        // Understands [Start] >= "date" and [Start] <= "date" joined by AND; dates are in the
        // current culture's short date form.
        public AppointmentCollection Restrict(string query)
        {
            // Every clause other than these two [Start] bounds is ignored here, and so is OR,
            // where the device's Restrict applies the whole query. If a bound appears twice, the
            // last one wins.
            DateTime f = from, t = to;
            foreach (Match m in Regex.Matches(query, "\\[Start\\]\\s*(>=|<=)\\s*\"([^\"]*)\""))
            {
                DateTime d = DateTime.Parse(m.Groups[2].Value, CultureInfo.CurrentCulture);
                if (m.Groups[1].Value == ">=")
                {
                    f = d;
                }
                else
                {
                    t = d;
                }
            }
            return new AppointmentCollection(f, t);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (XmlElement e in PimStore.Read("appointment"))
            {
                Appointment a = new Appointment(e);
                if (a.Start >= from && a.Start <= to)
                {
                    yield return a;
                }
            }
        }
    }

    public class Appointment
    {
        private DateTime start;

        internal Appointment(XmlElement e)
        {
            // Only the start time is read. The device's Appointment also carries its subject,
            // duration and other properties.
            start = DateTime.Parse(e.GetAttribute("start"), CultureInfo.InvariantCulture);
        }

        public DateTime Start
        {
            get { return start; }
        }
    }
}
