using SELRODEX.Kaluza.Model;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Represents an object's bounding box and page position during a change.
    /// </summary>
    [Serializable]
    public class NodePositionInfo
    {
        /// <summary>
        /// Gets the id of the node that was modified.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the new size of the item.
        /// </summary>
        public SizeM Size { get; private set; }

        /// <summary>
        /// Gets the new location of the item.
        /// </summary>
        public PointM Location { get; private set; }

        /// <summary>
        /// Gets the page number of the item.
        /// </summary>
        public int PageNumber { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodePositionInfo"/> class.
        /// </summary>
        /// <param name="id">The id of the node that was modified.</param>
        /// <param name="pageNumber">The page number of the item.</param>
        /// <param name="newX">The new x coordinate of the item.</param>
        /// <param name="newY">The new y coordinate of the item.</param>
        /// <param name="newW">The new width of the item.</param>
        /// <param name="newH">The new height of the item.</param>
        public NodePositionInfo(int id, int pageNumber, double newX, double newY, double newW, double newH)
        {
            Id = id;
            // Negative page numbers become 0, so Page is never negative.
            PageNumber = Math.Max(0, pageNumber);
            Size = new SizeM(newW, newH);
            Location = new PointM(newX, newY);
        }
    }
}
