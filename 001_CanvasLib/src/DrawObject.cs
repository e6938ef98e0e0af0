/*
 * Base type for items placed on a WPF canvas, holding position, title, description, a UID and the
 * DrawLine connections entering and leaving the item. GetObjectData writes the same keys that the
 * CustomSerializationInfo constructor reads back, so the two must change together. Setting InFocus
 * runs BeforeFocusChange and then, when focus is gained, FocusSet, which fills the canvas's
 * property panel. Drawing, moving, hit-testing and export are virtual no-ops or defaults for
 * subclasses to replace.
 */
using CanvasLib.CanvasObject;
using CanvasLib.Controls.ScriptBar;
using CanvasLib.Objects;
using SolmeNex.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using XPanels;

namespace CanvasLib
{
    public class DrawObject
    {

        public double x = 0;
        public double y = 0;
        public Canvas ctx;
        public bool HL = false;
        /// <summary>
        /// PropertyChanged is raised only when the new value differs, so assigning the same title
        /// twice notifies once.
        /// </summary>
        public virtual string title
        {
            get { return __title; }
            set
            {
                if (value != __title)
                {
                    __title = value;
                    OnPropertyChanged("title");
                }
            }
        }

        /// <summary>
        /// OBJECT GLOBAL PROPERTIES
        /// </summary>
        private string __title = "";
        public string description = "";

        protected bool infocus = false;
        /// <summary>
        /// The field is stored before the hooks run, so both hooks already see the new state;
        /// setting false calls only BeforeFocusChange.
        /// </summary>
        public bool InFocus
        {
            get
            {
                return infocus;
            }
            set
            {
                infocus = value;
                BeforeFocusChange(value);
                if (infocus) FocusSet(value);
            }
        }

        /// <summary>
        /// Sets focus without calling either hook, so the property panel is not rebuilt.
        /// </summary>
        public void SetFocusForced()
        {
            infocus = true;
        }

        protected string _uid;
        public String UID
        {
            get
            {
                return _uid;
            }
            // Only an empty string triggers generation, giving "FX" plus the upper-cased hex from
            // GenerateUID; null is stored unchanged.
            set
            {
                if (value != "")
                    _uid = value;
                else
                    _uid = "FX" + GenerateUID().ToUpper();
            }
        }

        public virtual void GetObjectData(CustomSerializationInfo info)
        {
            info.Add("InternalType", this.GetType().FullName);
            info.Add("x", x);
            info.Add("y", y);
            info.Add("title", title);
            info.Add("description", description);
            info.Add("uid", UID);
        }

        /// <summary>
        /// InternalType is written by GetObjectData but not read here, and an empty stored uid
        /// makes the UID setter create a new one.
        /// </summary>
        public DrawObject(Canvas ctx, CustomSerializationInfo info)
        {
            title = "";
            this.ctx = ctx;
            x = info.GetDouble("x");
            y = info.GetDouble("y");
            title = info.GetString("title");
            description = info.GetString("description");
            UID = info.GetString("uid");
        }

        /// <summary>
        /// With the default empty uid, the UID setter generates a fresh identifier.
        /// </summary>
        public DrawObject(Canvas ctx, double x, double y, string uid = "")
        {
            title = "";
            this.ctx = ctx;
            this.x = x;
            this.y = y;
            UID = uid;
        }

        public List<DrawLine> inSlots = new List<DrawLine>(); //INPUT CONNECTION
        public List<DrawLine> outSlots = new List<DrawLine>(); //OUPUT CONNECTION

        public virtual void move(Point p)
        {   
            
        }

        public virtual void move(Point p,Rect rect)
        {
            
        }

        public virtual void draw()
        {
           
        }

        public virtual Point GetOutPoint()
        {
            return new Point(x, y);
        }

        public virtual Point GetInPoint()
        {
            return new Point(x, y);
        }
        /// <summary>
        /// The index is ignored here, so every port shares one point unless a subclass overrides
        /// it.
        /// </summary>
        public virtual Point GetOutPoint(int fromIdx)
        {
            return GetOutPoint();
        }
        public virtual Point GetInPoint(int toIdx)
        {
            return GetInPoint();
        }

        public virtual void AddInSlot(DrawLine obj)
        {
            inSlots.Add(obj);
        }

        public virtual void AddOutSlot(DrawLine obj)
        {
            outSlots.Add(obj);
        }

        public virtual void RemoveInSlot(DrawLine obj)
        {
            inSlots.Remove(obj);  
        }

        public virtual void RemoveOutSlot(DrawLine obj)
        {
            outSlots.Remove(obj);        
        }

        protected virtual void BeforeFocusChange(bool newval)
        {

        }

        /// <summary>
        /// Needs ctx to be a DrawingCanvas; a true result means at least one connection in conns
        /// starts at this object.
        /// </summary>
        protected virtual bool HasOutgoingRelations()
        {
            var canvas = ctx as DrawingCanvas;
            return canvas.conns.Where(t => t.fromObj == this).ToList<connection_t>().Count > 0;
        }

        /// <summary>
        /// Needs ctx to implement IDrawingCanvas; the panel shows the runtime type name, the title,
        /// and an empty Source line, and a new ScriptEditorGasket replaces the canvas's current
        /// one.
        /// </summary>
        protected virtual void FocusSet(bool value)
        {
            if (!value) return;

            StackPanel content = new StackPanel();
            
            content.Children.Add(PropsHelper.GetHeader(GetType().Name));
            //STARTING NEW PROPERTY BLOCK
            List<List<FrameworkElement>> proplines =  new List<List<FrameworkElement>>();

            //PROPERTY : TITLE
            proplines.Add(PropsHelper.GetPropLine("Name", this.title));
            //PROPERTY : Source

            proplines.Add(PropsHelper.GetPropLine("Source", ""));

            content.Children.Add(PropsHelper.GetPropGrid(proplines,false));

         

            (this.ctx as IDrawingCanvas).props_win_content.Content = content;

            (this.ctx as IDrawingCanvas).SetScriptGasket(new ScriptEditorGasket());
        }


        /// <summary>
        /// Multiplies (byte + 1) over the 16 bytes of a new Guid, so a 0 byte adds factor 1 and 255
        /// adds factor 256; the product wraps in an unchecked context, then current ticks are
        /// subtracted, and a negative result prints as 16 two's-complement hex digits.
        /// </summary>
        public String GenerateUID()
        {
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
            {
                i *= ((int)b + 1);
            }
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        /// <summary>
        /// HL is set before visiting the lines, so a repeat call returns at once, which stops
        /// recursion if a line highlights this object again.
        /// </summary>
        public void highLight()
        {
            if (this.HL)
                return;
            this.HL = true;
            for (int i = 0; i < inSlots.Count; i++)
                inSlots[i].highLight();
            for (int i = 0; i < outSlots.Count; i++)
                outSlots[i].highLight();
        }

        /// <summary>
        /// The default never reports a hit.
        /// </summary>
        public virtual bool ContainsFull(double mx, double my)
        {
            return false;
        }

        public IDrawingCanvas GetDrawingCanvas()
        {
            return ctx as IDrawingCanvas;
        }

        public virtual string getExportData()
        {
            return "";
        }



       


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
