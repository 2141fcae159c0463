/*
 * Draws a half-transparent copy of a row in the adorner layer, shifted by offsets. The constructor
 * paints a rectangle of the row's current size with a VisualBrush of that row. Setting LeftOffset
 * or TopOffset asks the parent layer to update, and the layer then calls GetDesiredTransform
 * again, which adds the translation. The rectangle is the only visual child, and it is measured
 * and arranged to fill the adorner.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace UI_Task
{
    /// <summary>
    /// The drag image: a half-transparent copy of the adorned row, drawn LeftOffset and TopOffset
    /// away from where the row itself lies.
    /// </summary>
    public class TreeViewItemAdorner : Adorner
    {
        private Rectangle child;
        private double leftOffset;
        private double topOffset;

        public TreeViewItemAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            child = new Rectangle();
            // The size is read once, so the rectangle keeps the row's size as it was when the drag
            // began.
            child.Width = adornedElement.RenderSize.Width;
            child.Height = adornedElement.RenderSize.Height;
            child.Fill = new VisualBrush(adornedElement);
            child.Opacity = 0.5;
            AddVisualChild(child);
            // Hit tests pass through the image to the elements under the pointer.
            IsHitTestVisible = false;
        }

        public double LeftOffset
        {
            get { return leftOffset; }
            set
            {
                leftOffset = value;
                UpdatePosition();
            }
        }

        public double TopOffset
        {
            get { return topOffset; }
            set
            {
                topOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// The layer asks GetDesiredTransform again only when told to update.
        /// </summary>
        private void UpdatePosition()
        {
            AdornerLayer adornerLayer = VisualTreeHelper.GetParent(this) as AdornerLayer;
            // Until the adorner is added to a layer its parent is null, so an offset set earlier
            // only shows when the layer next asks for the transform.
            if (adornerLayer != null)
                adornerLayer.Update(AdornedElement);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The offsets are added after the base transform, so they apply in the layer's
            // coordinates: 10 and 20 draw the image 10 right of and 20 below the row.
            result.Children.Add(new TranslateTransform(leftOffset, topOffset));
            return result;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(constraint);
            return child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored, since VisualChildrenCount is always 1.
            return child;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
    }
}
