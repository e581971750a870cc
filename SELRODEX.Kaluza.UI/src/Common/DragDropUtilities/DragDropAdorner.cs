/*
 * Shows a drag-and-drop feedback visual above an element in its adorner layer, shifted by a
 * position that can change. The constructor puts the visual in a ContentPresenter, makes that
 * presenter the adorner's only visual child and adds the adorner to the given layer. SetPosition
 * stores an offset, and GetDesiredTransform applies that offset after the normal placement. Detach
 * takes the adorner back out of the layer.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common.DragDropUtilities
{
    /// <summary>
    /// Dragdrop adorner to display feedback visual.
    /// </summary>
    public class DragDropAdorner : Adorner
    {
        #region Data

        private AdornerLayer AdornerLayer;

        private ContentPresenter ContentPresenter;

        private double Left;

        private double Top;

        #endregion // Data

        #region Constructor

        public DragDropAdorner(Visual feedback, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            // Hit testing is off so that drag events and mouse hits go to the elements under the
            // feedback and not to the adorner.
            IsHitTestVisible = false;

            ContentPresenter = new ContentPresenter();
            ContentPresenter.Content = feedback;

            // The presenter must be added as a visual child to be drawn.
            AddVisualChild(ContentPresenter);

            AdornerLayer = adornerLayer;
            AdornerLayer.Add(this);
        }

        #endregion // Constructor

        #region Public Properties

        /// <summary>
        /// Gets the visual displayed in the DragDropAdorner.
        /// </summary>
        public object Visual
        {
            get
            {
                return ContentPresenter.Content;
            }
        }

        #endregion // Public Properties
        #region Public Methods

        /// <summary>
        /// Sets the position of the adorner.
        /// </summary>
        public void SetPosition(Point point)
        {
            Left = point.X;
            Top = point.Y;

            if (AdornerLayer != null)
            {
                // Update makes the layer call GetDesiredTransform again, so the new Left and Top
                // are used on the next layout.
                AdornerLayer.Update(AdornedElement);
            }
        }

        #endregion // Public Methods
        #region Override

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            ContentPresenter.Measure(constraint);
            return ContentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The presenter is always placed at the origin, and GetDesiredTransform moves it.
            ContentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because VisualChildrenCount always reports one child.
            return ContentPresenter;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // The base placement comes first, then the offset: a point of (10, 20) moves the
            // visual 10 right and 20 down from where the adorned element would put it.
            return new GeneralTransformGroup
            {
                Children =
				{
					base.GetDesiredTransform(transform),
					new TranslateTransform(Left, Top),
				}
            };
        }

        #endregion // Override
        #region public methods

        public void Detach()
        {
            // The constructor added the adorner to the layer, so it stays there until this call.
            AdornerLayer.Remove(this);
        }

        #endregion public methods
    } // DragDropAdorner
}
