/*
 * Holds a view scale and a print resolution as width/height pairs, exposed both as public fields
 * and as properties. It can produce a copy, or a copy with each pair's two components swapped.
 */
using System;
using System.Drawing;

namespace Hit
{
	[Serializable]
    public class DeviceContextBase : System.ICloneable
    {
        public SizeF _viewScale;
        public SizeF _printResolution;

        public SizeF ViewScale
        {
            get { return _viewScale; }
            set { _viewScale = value; }
        }
        
        public SizeF PrintResolution
        {
            get { return _printResolution; }
            set { _printResolution = value; }
        }

        public DeviceContextBase(SizeF viewScale, SizeF printRes )
        {
            _viewScale = viewScale;
            _printResolution = printRes;
        }

        /// <summary>
        /// Swaps Width and Height in both pairs and returns a new instance, leaving this one
        /// unchanged; for example, view scale (2, 3) becomes (3, 2).
        /// </summary>
        public DeviceContextBase Vertical
        {
            get
            {
                return new DeviceContextBase(new SizeF(_viewScale.Height, _viewScale.Width), new SizeF(_printResolution.Height, _printResolution.Width) );
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Rebuilds both pairs from their component values; SizeF is a struct, so the copy shares
        /// no state with the original.
        /// </summary>
        public object Clone() //ICloneable
        {
            return new DeviceContextBase(new SizeF(_viewScale.Width, _viewScale.Height), new SizeF(_printResolution.Width, _printResolution.Height));
        }
	
	    #endregion
    }
}
