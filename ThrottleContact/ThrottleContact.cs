/*
 * Shows one Outlook contact as a row plugin: a message carrying a contactId picks that contact,
 * and a repaint draws its photo, name and tap icons through Tools. Each paint renders into an
 * off-screen bitmap and keeps the returned Actions, so taps are hit-tested against the layout that
 * was last drawn. The picked contact and the OutlookSession it came from are kept together and
 * replaced together.
 */
using System;
using System.Drawing;
using System.Windows.Forms; using System.IO;
using ThrottleLauncher.PluginFrameWork;

using Microsoft.WindowsMobile.PocketOutlook;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using ThrottleLibrary.Util.Images;
using ThrottleLibrary.Util;
namespace ThrottleContact
{
    public partial class ThrottleContact : RowPlugin
    {
        /// <summary>
        /// Tap targets from the last paint, with rectangles set while they were drawn.
        /// </summary>
        List<Tools.Action> Actions = new List<Tools.Action>();
        Contact contacto = null;
        OutlookSession session = null;
        List<ContactProperty> Properties = new List<ContactProperty>();
        IntPtr handle;
        Tools.CONTACT_DRAWING_INFO cdi;
        public ThrottleContact()
        {
            InitializeComponent();

            // Reading Handle creates the window handle, which LoadContact later passes to
            // UpdateWindow and InvalidateRect.
            handle = this.Handle;

            this.MessageReceived += new ThrottleMessage(ThrottleContact_MessageReceived);
            this.Resize+=new EventHandler(ThrottleContact_Resize);
            this.MouseUp += new MouseEventHandler(ThrottleContact_MouseUp);
        }

        void ThrottleContact_MouseUp(object sender, MouseEventArgs e)
        {
            // Taps over the photo column open the contact's dialog on a new thread. For example,
            // at Height 130 the bound is 130*0.8*3/4 = 78, so X from 11 to 87 opens the dialog and
            // any other X goes to the icon actions.
            if (contacto != null && e.X - 10 > 0 && e.X - 10 < (Height * 0.8 * 3d / 4d))
                new Thread(contacto.ShowDialog).Start();
            else
            {
                foreach(Tools.Action a in Actions)
                    if (a.Contains(new Point(e.X, e.Y)))
                        a.Execute();
                
            }
        }

        void ThrottleContact_Resize(object sender, EventArgs e)
        {
            // These fields hide the control's own size, stay 0 until the first Resize, and are
            // what Paint sizes its buffer with.
            Height = base.Height;
            Width = base.Width;
        }
        int Height = 0;
        int Width = 0;
        /// <summary>
        /// Every contact is scanned in turn until the one whose ItemId matches contactId; if none
        /// matches, the shown contact stays as it is. The shown contact belongs to its session, so
        /// that session is kept until another contact replaces it.
        /// </summary>
        void ThrottleContact_MessageReceived(Dictionary<string, string> arguments)
        {
            // The reference from before the scan shows whether LoadContact swapped in a different
            // contact.
            Contact shown = contacto;
            OutlookSession o = new OutlookSession();
            foreach (Contact c in o.Contacts.Items)
            {
                if (arguments["contactId"] == c.ItemId.ToString())
                {
                    LoadContact(c);
                    break;
                }
            }
            // LoadContact returns early for the same ItemId, so contacto only changes for another
            // contact, whose session must then outlive it.
            if (contacto == shown)
                o.Dispose();
            else
            {
                if (session != null) session.Dispose();
                session = o;
            }
        }
        void Paint(Graphics g)
        {
            Bitmap bmp = new Bitmap(Width, Height);
            try
            {
                using (Graphics drawBuffer = Graphics.FromImage(bmp))
                {
                    // The background goes into the buffer because OnPaintBackground erases
                    // nothing.
                    this.PaintBackground(drawBuffer);
                    Actions = Tools.DrawContactInfo(cdi, drawBuffer, Width, Height, true, contacto);
                }
            }
            catch (Exception er)
            {
                // No icon of a paint that failed can be tapped.
                Actions = new List<Tools.Action>();
                Debug.WriteLine("Error in contacts: " + er);
            }
            g.DrawImage(bmp, 0, 0);
            bmp.Dispose();
        }
        private void LoadContact(Contact c)
        {
            // Reloading the same contact would only cause a needless redraw.
            if (contacto != null && contacto.ItemId == c.ItemId)
                return;
            try
            {
                contacto = c;
            }
            catch (Exception er)
            {
                Debug.WriteLine("Error in contacts: " + er);
            }
            Tools.UpdateWindow(handle);
            // A null rectangle invalidates the whole client area, with no erase, so OnPaint
            // redraws the new contact.
            Tools.InvalidateRect(handle, IntPtr.Zero, false);
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Paint(e.Graphics);
            }
            catch (Exception er)
            {
                Debug.WriteLine("Error in contacts: " + er);
            }
        }



        public override void  Init(Dictionary<string, string> arguments)
        {
            // Must run before the first paint, since cdi supplies the icon folder and colors.
            cdi = new Tools.CONTACT_DRAWING_INFO(arguments);
        }
    }
}
