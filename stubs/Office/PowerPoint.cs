// Plain stand-in for the PowerPoint interop (Microsoft.Office.Interop.PowerPoint and
// Microsoft.Office.Core). PowerPoint itself is a host program and is not rebuilt: this reads a
// .pptx with DocumentFormat.OpenXml (slide count, slide size, hidden slides) and exports each
// slide as a blank PNG of the asked size, since drawing a slide is PowerPoint's work. A file it
// cannot read, such as a binary .ppt, throws.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpWindowState { ppWindowMinimized = 2 }

    /// <summary>
    /// The PowerPoint program; this stand-in opens no windows.
    /// </summary>
    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
            Windows = new DocumentWindows();
        }

        public Presentations Presentations { get; private set; }
        public DocumentWindows Windows { get; private set; }
    }

    public class Presentations
    {
        private readonly Application application;

        internal Presentations(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// Reads the presentation; the window and repair switches have nothing to act on here.
        /// </summary>
        public Presentation Open2007(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow, MsoTriState openAndRepair)
        {
            return new Presentation(application, fileName);
        }
    }

    public class Presentation
    {
        internal Presentation(Application application, string fileName)
        {
            Application = application;
            using (PresentationDocument doc = PresentationDocument.Open(fileName, false))
            {
                PresentationPart part = doc.PresentationPart;
                var size = part.Presentation.SlideSize;
                // Slide sizes are stored in EMU; a point is 12700 EMU.
                PageSetup = new PageSetup(size.Cx.Value / 12700f, size.Cy.Value / 12700f);
                var slides = new List<Slide>();
                foreach (DocumentFormat.OpenXml.Presentation.SlideId id in part.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>())
                {
                    var slidePart = (SlidePart)part.GetPartById(id.RelationshipId);
                    bool hidden = slidePart.Slide.Show != null && !slidePart.Slide.Show.Value;
                    slides.Add(new Slide(hidden));
                }
                Slides = new Slides(slides);
            }
        }

        public Application Application { get; private set; }
        public PageSetup PageSetup { get; private set; }
        public Slides Slides { get; private set; }

        public void Close()
        {
        }
    }

    public class PageSetup
    {
        internal PageSetup(float slideWidth, float slideHeight)
        {
            SlideWidth = slideWidth;
            SlideHeight = slideHeight;
        }

        /// <summary>In points.</summary>
        public float SlideWidth { get; private set; }
        /// <summary>In points.</summary>
        public float SlideHeight { get; private set; }
    }

    public class Slides
    {
        private readonly List<Slide> slides;

        internal Slides(List<Slide> slides)
        {
            this.slides = slides;
        }

        public int Count
        {
            get { return slides.Count; }
        }

        /// <summary>
        /// One-based, as in PowerPoint.
        /// </summary>
        public Slide this[int index]
        {
            get { return slides[index - 1]; }
        }
    }

    public class Slide
    {
        internal Slide(bool hidden)
        {
            SlideShowTransition = new SlideShowTransition(hidden ? MsoTriState.msoTrue : MsoTriState.msoFalse);
        }

        public SlideShowTransition SlideShowTransition { get; private set; }

        /// <summary>
        /// Writes a blank white picture of the asked size; only PowerPoint can draw the slide.
        /// </summary>
        public void Export(string fileName, string filterName, int scaleWidth, int scaleHeight)
        {
            using (Bitmap bmp = new Bitmap(scaleWidth, scaleHeight))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                bmp.Save(fileName, ImageFormat.Png);
            }
        }
    }

    public class SlideShowTransition
    {
        internal SlideShowTransition(MsoTriState hidden)
        {
            Hidden = hidden;
        }

        public MsoTriState Hidden { get; private set; }
    }

    /// <summary>
    /// The open PowerPoint windows; this stand-in never has any.
    /// </summary>
    public class DocumentWindows : IEnumerable
    {
        private readonly List<DocumentWindow> windows = new List<DocumentWindow>();

        public IEnumerator GetEnumerator()
        {
            return windows.GetEnumerator();
        }
    }

    public class DocumentWindow
    {
        public PpWindowState WindowState { get; set; }
    }
}
