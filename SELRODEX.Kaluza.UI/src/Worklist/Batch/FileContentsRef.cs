using System;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	/// <summary>
	/// Represents a reference to a dataset within FileContents, along with its Guid and index.
	/// </summary>
	public class FileContentsRef
	{
		#region Fields

		private Guid _UniqueID;
		private int _Index;
		/// <summary>
		/// ChildIndex is -1 for the root dataset itself; otherwise it is the position of the child
		/// under the dataset at Index.
		/// </summary>
		private int _ChildIndex;

		#endregion

		#region Constructors

		/// <summary>
		/// FileContentsRef constructor
		/// </summary>
		/// <param name="uniqueID">The Guid associated with the dataset</param>
		/// <param name="index">The index of the dataset</param>
		/// <param name="childIndex">The index of the child of the dataset, or -1 if the root dataset</param>
		public FileContentsRef(Guid uniqueID, int index, int childIndex)
		{
			// All fields are set only here and have no setters, so a reference never changes after
			// it is built.
			_UniqueID = uniqueID;
			_Index = index;
			_ChildIndex = childIndex;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The Guid associated with the dataset
		/// </summary>
		public Guid UniqueID
		{
			get
			{
				return _UniqueID;
			}
		}
		/// <summary>
		/// The index of the dataset
		/// </summary>
		public int Index
		{
			get
			{
				return _Index;
			}
		}
		/// <summary>
		/// The index of the child dataset
		/// </summary>
		public int ChildIndex
		{
			get
			{
				return _ChildIndex;
			}
		}
		#endregion
	}
}
