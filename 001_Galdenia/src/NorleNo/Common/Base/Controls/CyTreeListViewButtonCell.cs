/*
 * A tree-list cell that paints a push button while idle, showing either text or a centred bitmap.
 * It builds a real Button for editing on request. A click on that button, or activation of the
 * cell, is raised as ButtonClicked through CyBasic.RaiseEvent, under the same m_eventLock used to
 * add and remove handlers. Text and Name are kept in fields so they survive until the button
 * exists and can be copied onto it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galdenia.BrileRa.Core;

namespace NorleNo.Common.Base.Controls
{
    public class CyTreeListViewButtonCell : CyTreeListViewCell
    {
        #region Members
        /// <summary>
        /// Null until GenerateControl runs. The Name and Text setters store their value and forward
        /// it only once the button exists.
        /// </summary>
        private Button m_editControl;
        private String m_text;
        /// <summary>
        /// Starts null and is set only through the Name property.
        /// </summary>
        private String m_name;

        #region change the ICON for this method
        /// <summary>
        /// m_img is assigned only when this flag is true in the constructor, and drawing reads it
        /// only in that case.
        /// </summary>
        private bool m_imageReq;
        private Bitmap m_img;
        #endregion
        #endregion
        #region Events
        private event EventHandler m_ButtonClicked;
        /// <summary>
        /// Adding and removing under m_eventLock keeps subscription in step with
        /// CyBasic.RaiseEvent, which is given the same lock.
        /// </summary>
        public event EventHandler ButtonClicked
        {
            add
            {
                lock (m_eventLock)
                {
                    m_ButtonClicked += value;
                }
            }
            remove
            {
                lock (m_eventLock)
                {
                    m_ButtonClicked -= value;
                }
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Defaults to the shared CyTreeListViewResource.search bitmap, an editable cell, empty
        /// colours and an 8-point generic sans-serif font.
        /// </summary>
        public CyTreeListViewButtonCell(string displayText, bool imageRequired)
            : this(displayText, Color.Empty, Color.Empty, new Font(FontFamily.GenericSansSerif, 8.0F), true,imageRequired, CyTreeListViewResource.search)
        {           
        }

        public CyTreeListViewButtonCell(string displayText, bool imageRequired,Bitmap image)
            : this(displayText, Color.Empty, Color.Empty, new Font(FontFamily.GenericSansSerif, 8.0F), true, imageRequired, image)
        {
        }
      
        public CyTreeListViewButtonCell(string displayText, Color fore, Color back, Font font, bool editable,bool imageRequired,Bitmap image)
            : base(fore, back, font, editable)
        {
            m_text = displayText;
            m_imageReq = imageRequired;
            if (imageRequired)
            {
                m_img = image;
                // Turns magenta pixels see-through; this alters the passed bitmap itself, so every
                // cell sharing it (such as CyTreeListViewResource.search) is affected.
                m_img.MakeTransparent(Color.Magenta);
            }

        }
        #endregion
        #region Properties
        /// <summary>
        /// The control to be used for editing the cell.
        /// </summary>
        public override Control EditControl
        {
            get
            { 
                return m_editControl; 
            }
        }
        public String Name
        {
            get
            { return m_name; }
            set
            {
                if (m_editControl != null)
                    m_editControl.Name = value;
                m_name = value; 
            }
        }
        public override String Text
        {
            get
            { return m_text; }
            set
            {
                m_text = value;
                if (m_editControl != null)
                {
                    m_editControl.Text = value;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Paints the idle look without any control. Both branches draw the normal, unfocused
        /// button state.
        /// </summary>
        protected internal override void DrawDummyControl(Graphics g, Rectangle cellBounds, Font font, TextFormatFlags flags)
        {
            if (!m_imageReq)
            {
                ButtonRenderer.DrawButton(g, cellBounds, m_text, font, flags, false, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
            }
            else
            {
                GraphicsUnit units = GraphicsUnit.World;
                RectangleF rect = m_img.GetBounds(ref units);

                // The image is centred in the cell. For a 100x20 cell at X,Y and a 16x16 image, it
                // lands at X+42, Y+2.
                Rectangle imageBounds = new Rectangle(cellBounds.X + (cellBounds.Width - (int)rect.Width) / 2, cellBounds.Y + (cellBounds.Height - (int)rect.Height) / 2, (int)rect.Width, (int)rect.Height);
                ButtonRenderer.DrawButton(g, cellBounds, m_text, font, flags, m_img, imageBounds, false, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
            }               

        }

        /// <summary>
        /// Raises ButtonClicked directly with null EventArgs. Because m_editControl_Click ignores
        /// its sender, handlers receive m_editControl as the sender either way.
        /// </summary>
        protected internal override void ActivateControl()
        {
            m_editControl.Focus();
            m_editControl_Click(m_editControl.Parent, null);
        }

        /// <summary>
        /// Each call creates a new Button. It is set up from the stored text, name and image before
        /// base.GenerateControl.
        /// </summary>
        protected internal override void GenerateControl()
        {
            m_editControl = new Button();
            m_editControl.FlatStyle = FlatStyle.Standard;                    
            m_editControl.UseVisualStyleBackColor = true;
            m_editControl.Visible = true;
            m_editControl.Text = m_text;
            m_editControl.Name = m_name;          
            if (m_imageReq)
            {
                m_editControl.Image = m_img;                
            }            
            base.GenerateControl();
            // The Click handler is attached after the base call.
            m_editControl.Click += new EventHandler(m_editControl_Click);                       
        }

        private void m_editControl_Click(object sender, EventArgs e)
        {
            CyBasic.RaiseEvent(m_ButtonClicked, m_editControl, e, m_eventLock);
        }

        /// <summary>
        /// This cell has no options image, so OptionsImage returns null and a click on it does
        /// nothing.
        /// </summary>
        protected internal override void OptionsImageClicked()
        {
        }

        protected internal override Image OptionsImage
        {
            get
            {
                return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Shared static resources for tree-list cells. search, Expanded and Collapsed are read once
    /// from BrileRaGuiResource, so every cell built with the two-argument constructor uses the same
    /// search Bitmap object.
    /// </summary>
    public class CyTreeListViewResource
    {

        public CyTreeListViewResource()
        {
        }
        public static Bitmap search = BrileRaGuiResource.search;
        public static String CyStringViewerWrap = "Word wrap";
        public static String CyStringViewerTitle = "String viewer";
        public static String CyStringViewerClose = "Close";
        public static System.Drawing.Bitmap Expanded = Galdenia.BrileRa.Core.BrileRaGuiResource.minus;
        public static System.Drawing.Bitmap Collapsed = Galdenia.BrileRa.Core.BrileRaGuiResource.plus;
    }
}
