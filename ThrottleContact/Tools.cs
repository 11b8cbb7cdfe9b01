/*
 * Lays out and draws a contact card and builds its tap targets. GetActionsList makes one Action
 * per available phone number, e-mail or SMS, stacked in a left and a right column. DrawContactInfo
 * paints a cropped photo in a shadowed frame, the name line and then each Action. An Action gets
 * its hit rectangle only in Paint, so Contains is false until it has been drawn; Execute then
 * sends mail, opens SMS or places a call. CONTACT_DRAWING_INFO turns the plugin arguments into the
 * icon folder and three colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.WindowsMobile.PocketOutlook;
using ThrottleLibrary.Util.Images;
namespace ThrottleContact
{
    class Tools
    {

        public class Action
        {

            [DllImport("cellcore.dll")]
            private static extern int tapiRequestMakeCall(string sAddr, string lpszAppName,string lpszCalledParty, string lpszComment);
            
            private Contact contacto;
            private string path;
            /// <summary>
            /// Empty until Paint sets it, so a never-drawn action matches no tap.
            /// </summary>
            private Rectangle rect = Rectangle.Empty;
            private ActionAlignment al;
            private int top;
            private ActionType at;
            private int ParentWidth, ParentHeight;
            private string Path;
            public enum ActionType { Work, SMS, Mail, Home, Mobile, Details};
            public enum ActionAlignment{Left,Right};
            public Action(string path, Contact contact, int top, ActionAlignment al, ActionType at, int ParentWidth, int ParentHeight)
            {
                this.at = at;
                this.path = path;
                this.al = al;
                this.top = top;
                contacto = contact;
                this.ParentHeight = ParentHeight;
                this.ParentWidth = ParentWidth;
                Path = path;
            }

            public void Paint(Graphics g)
            {
                ThrottleImage img = ImageFactory.GetInstance(path);

                // For example, ParentHeight 130 gives a frame 104 high and 78 wide, so left icons
                // start at x 98.
                int iFrameHeight = (int)(ParentHeight * 0.8);
                int iFrameWidth = iFrameHeight * 3 / 4;

                switch (al)
                {
                    case ActionAlignment.Left:
                      
                        rect = new Rectangle(iFrameWidth+20, top, img.Width, img.Height);
                        break;
                    default:
                        // Right icons sit 10 pixels from the edge: width 329 and a 32-pixel icon
                        // give x 287.
                        rect = new Rectangle(ParentWidth - img.Width-10, top, img.Width, img.Height);
                        break;
                }
                // The image draws through a native device context; the HDC is released right after
                // so the Graphics can be used again.
                IntPtr hdc = g.GetHdc();
                img.Draw(hdc, rect.X, rect.Y, rect.Width,rect.Height);
                g.ReleaseHdc(hdc);
            }
            public bool Contains(Point p)
            {
                return rect.Contains(p);
            }

            public void Execute()
            {
                string s = "";
                switch(at)
                {
                    // Mail and SMS launch another program and return, so only the phone cases
                    // reach the call below.
                    case ActionType.Mail: System.Diagnostics.Process.Start("mailto:" + contacto.Email1Address, null); return;
                    case ActionType.SMS: System.Diagnostics.Process.Start("tmail", "-to \"" + contacto.MobileTelephoneNumber + "\" -service \"SMS\""); return;
                    case ActionType.Home: s = contacto.HomeTelephoneNumber; break;
                    case ActionType.Work: s = contacto.BusinessTelephoneNumber; break;
                    case ActionType.Mobile: s = contacto.MobileTelephoneNumber; break;
                }
                tapiRequestMakeCall(s, null, null, null);
            }
            public string GetText()
            {
                switch(at)
                {
                    case ActionType.SMS:
                    // Mail and SMS have no number text; the default case covers Mobile and any
                    // other type.
                    case ActionType.Mail: return "";
                    case ActionType.Home: return contacto.HomeTelephoneNumber;
                    case ActionType.Work: return contacto.BusinessTelephoneNumber;
                    default: return contacto.MobileTelephoneNumber;
                }
            }
        }
        [DllImport("coredll.dll")]
        public static extern int UpdateWindow(IntPtr hwnd);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr child, IntPtr newParent);
        [DllImport("coredll.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        /// <summary>
        /// A null contact yields an empty list, so nothing is drawn or tappable.
        /// </summary>
        private static List<Action> GetActionsList(int Width, int Height, Contact c, string Path)
        {
            List<Action> l = new List<Action>();
            int top;
            if (c != null){
                // Left column holds work, mobile and home from top 30, 40 apart, skipping empty
                // numbers: with no work number, mobile sits at 30 and home at 70.
                top = 30;
                if (c.BusinessTelephoneNumber.Length > 0){
                    l.Add(new Action(Path + "work.png", c, top, Action.ActionAlignment.Left, Action.ActionType.Work, Width, Height));
                    top += 40;
                }

                if (c.MobileTelephoneNumber.Length > 0){
                    l.Add(new Action(Path + "mobile.png", c, top, Action.ActionAlignment.Left, Action.ActionType.Mobile, Width, Height));
                    top += 40;
                }

                if (c.HomeTelephoneNumber.Length > 0)
                    l.Add(new Action(Path + "home.png", c, top, Action.ActionAlignment.Left, Action.ActionType.Home, Width, Height));

                // The right column starts again at 30 with mail, then SMS, which appears only when
                // a mobile number exists.
                top = 30;
                if (c.Email1Address.Length > 0){
                    l.Add(new Action(Path + "mail.png", c, top, Action.ActionAlignment.Right, Action.ActionType.Mail, Width, Height));
                    top += 40;
                }

                if (c.MobileTelephoneNumber.Length>0)
                    l.Add(new Action(Path + "sms.png", c, top, Action.ActionAlignment.Right, Action.ActionType.SMS, Width, Height));
            }
            return l;
        }


        public static List<Action> DrawContactInfo(CONTACT_DRAWING_INFO cdi, Graphics g, int Width, int Height, bool includePhoto, Contact contacto)
        {
            List<Action> actions = GetActionsList(Width, Height, contacto, cdi.Path);
            if (contacto != null){
                if (includePhoto)
                {
                    Image img = assertContactPicture(contacto, cdi.Path);
                    // The drawn photo uses 70 percent of the height: Height 130 gives 91 by 68 and
                    // a ratio of about 0.747.
                    int iFrameHeight = (int)(Height * 0.7);
                    int iFrameWidth = iFrameHeight * 3 / 4;
                    float prop = (float)iFrameWidth / (float)iFrameHeight;
                    Rectangle srcRect;
                    // A taller picture keeps its full width and is cropped in height, starting a
                    // third of the spare rows down: 100x200 takes 133 rows from row 22. A wider
                    // one is cropped in width and centered: 200x100 takes 74 columns from column
                    // 63.
                    if (prop >= ((float)img.Width / (float)img.Height))
                        srcRect = new Rectangle(0, (img.Height - (int)(img.Width / prop)) / 3, img.Width, (int)(img.Width / prop));
                    else
                        srcRect = new Rectangle((img.Width - (int)(img.Height * prop)) / 2, 0, (int)(img.Height * prop), img.Height);

                    // The frame is 8 pixels bigger than the photo and starts 4 pixels before it,
                    // leaving a 4-pixel border; with Height 130 the frame top is 25 and the photo
                    // top 29.
                    using (SolidBrush frame = new SolidBrush(cdi.frameColor))
                        g.FillRectangle(frame, new Rectangle(6, 6 + (Height - iFrameHeight) / 2, iFrameWidth + 8, iFrameHeight + 8));
                    // The shadow runs along the bottom and up the right side, just outside the
                    // frame.
                    using (Pen shadow = new Pen(cdi.frameShadow, 3))
                        g.DrawLines(shadow, new Point[]{new Point(7,15+ (Height - iFrameHeight) / 2+ iFrameHeight),
                                                                        new Point(iFrameWidth+15, 15+ (Height - iFrameHeight) / 2+ iFrameHeight),
                                                                        new Point(iFrameWidth+15, 7+ (Height - iFrameHeight) / 2)});
                    
                    g.DrawImage(img, new Rectangle(10, 10 + (Height - iFrameHeight) / 2, iFrameWidth, iFrameHeight), srcRect, GraphicsUnit.Pixel);
                    // The caller disposes the image here, whether it is the contact's own picture
                    // or the fallback file.
                    img.Dispose();
                }

                // Name line: first name, last name and nickname in parentheses, each left out when
                // empty.
                string Guay = "";
                if (contacto.FirstName.Length != 0)
                    Guay += (contacto.FirstName + " ");
                if (contacto.LastName.Length != 0)
                    Guay += contacto.LastName + " ";
                if (contacto.Nickname.Length != 0)
                    Guay += "(" + contacto.Nickname + ")";
                FontFamily f = FontFamily.GenericSansSerif;
                // Only the family name is needed to build the font, so the family is disposed at
                // once.
                string nombre = f.Name; f.Dispose();
                using (Font font = new Font(nombre, 12, FontStyle.Underline))
                using (SolidBrush front = new SolidBrush(cdi.frontColor))
                    g.DrawString("" + Guay, font, front, 10, 5);

                // Icons are painted last, over the photo and name, and this is where each Action
                // gets its hit rectangle.
                foreach (Action a in actions)
                    a.Paint(g);
            }
            return actions;
        }

        public static Image assertContactPicture(Contact c, string Path){
            Image img = c.Picture;
            // Contacts without a picture use no_photo.jpg from the icon folder.
            if (img == null)
                img = new Bitmap(Path + "no_photo.jpg");
            return img;
        }

        public struct CONTACT_DRAWING_INFO{
            public Color frameColor,
                frameShadow, 
                frontColor;
            public string Path;
            public CONTACT_DRAWING_INFO(Dictionary<string,string> arguments){
                // IconsPath is required, and file names are appended straight onto it, so it must
                // end with a separator.
                Path = arguments["IconsPath"];
                frameColor = Color.White;
                frameShadow = Color.Gray;
                frontColor = Color.White;
                if (arguments.ContainsKey("FrameColor")) frameColor = getColorFromString(arguments["FrameColor"]);
                if (arguments.ContainsKey("FrameShadow")) frameShadow = getColorFromString(arguments["FrameShadow"]);
                if (arguments.ContainsKey("FrontColor")) frontColor = getColorFromString(arguments["FrontColor"]);
            }
            private static Color getColorFromString(string s){
                // Expects "r,g,b" in decimal, for example "255,128,0"; parts after the third are
                // ignored, and fewer than three throw.
                string[] rgb = s.Split(',');
                int r = Int32.Parse(rgb[0]);
                int g = Int32.Parse(rgb[1]);
                int b = Int32.Parse(rgb[2]);
                return Color.FromArgb(r, g, b);
            }
        }
    }
}
