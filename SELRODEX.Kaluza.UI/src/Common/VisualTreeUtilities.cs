#region Usings

using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

#endregion

namespace SELRODEX.Kaluza.UI.Common
{
	/// <summary>
	/// Helpers that walk the WPF visual tree up and down.
	/// </summary>
	public static class VisualTreeUtilities
	{
		/// <summary>
		/// 	Walks entire visual tree
		/// </summary>
		/// <param name="obj"> Visual root object </param>
		/// <param name="action"> The action to perform for each visually based object. </param>
		public static void WalkVisualTree(this DependencyObject obj, Action<DependencyObject> action)
		{
			WalkVisualTree(obj, action, a => true);
		}

		/// <summary>
		/// Walks a tree element and executes an action for each element, when the continue walking predicate returns true.  It stops at each element when the continue walking predicate returns false and moves onto the next element.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="action"></param>
		/// <param name="continueWalking"></param>
		public static void WalkVisualTree(this DependencyObject obj, Action<DependencyObject> action,
			Predicate<DependencyObject> continueWalking)
		{
			// When the predicate rejects a node, neither that node nor any of its descendants gets
			// the action.
			if (obj == null || !continueWalking(obj))
			{
				return;
			}

			// Pre-order: a parent is handled before its children. Recursion depth equals tree
			// depth.
			action(obj);

			var childrenCount = VisualTreeHelper.GetChildrenCount(obj);
			for (var i = 0; i < childrenCount; i++)
			{
				var currentChild = VisualTreeHelper.GetChild(obj, i);
				WalkVisualTree(currentChild, action, continueWalking);
			}
		}

		/// <summary>
		/// 	Finds first parent of visual object that satisfies a predicate by walking up the visual tree.
		/// </summary>
		/// <param name="obj"> Child visual object </param>
		/// <param name="predicate"> Predicate to match results against </param>
		/// <returns> First parent visual object that matches predicate </returns>
		public static DependencyObject FindVisualParent(this DependencyObject obj, Predicate<DependencyObject> predicate)
		{
			return FindVisualParent(obj, predicate, false);
		}

		/// <summary>
		/// 	Finds first parent of visual object that satisfies a predicate by walking up the visual tree.
		/// </summary>
		/// <param name="obj"> Child visual object </param>
		/// <param name="predicate"> Predicate to match results against </param>
		/// <returns> First parent visual object that matches predicate </returns>
		public static DependencyObject FindVisualParent(this DependencyObject obj, Predicate<DependencyObject> predicate,
			bool useLogical)
		{
			if (obj == null)
			{
				return null;
			}

			// The start object itself is tested first, so a match on obj returns obj.
			if (predicate(obj))
			{
				return obj;
			}

			var visual = obj as Visual;
			if (visual != null)
			{
				var parent = VisualTreeHelper.GetParent(obj);
				// The logical parent and the popup placement target are tried only when there is
				// no visual parent and useLogical is set.
				if (parent == null) // Looking into logical tree
				{
					if (useLogical)
					{
						parent = LogicalTreeHelper.GetParent(obj);

						// Hooking up popups
						var popup = obj as Popup;
						// A popup's content root has no visual or logical parent, so the walk
						// continues from the element the popup is placed on.
						if (parent == null && popup != null)
						{
							parent = popup.PlacementTarget;
						}
					}
				}
				obj = parent;
			}
			else
			{
				// Content elements such as text elements are not Visuals and are climbed through
				// their logical Parent.
				var element = obj as FrameworkContentElement;
				if (element != null)
				{
					obj = element.Parent;
				}
				else
				{
					// Only Visuals and FrameworkContentElements can be climbed; anything else
					// throws.
					throw new ArgumentException("Cannot Walk Parent Tree of " + obj.GetType());
				}
			}

			return FindVisualParent(obj, predicate, useLogical);
		}

		/// <summary>
		/// 	Finds first child of visual object that satisfies a predicate by walking down the visual tree.
		/// </summary>
		/// <param name="obj"> Parent visual object </param>
		/// <param name="predicate"> Predicate to match results against </param>
		/// <returns> First child visual object that matches predicate </returns>
		public static DependencyObject FindVisualChild(this DependencyObject obj, Predicate<DependencyObject> predicate)
		{
			if (obj == null)
			{
				return null;
			}

			if (predicate(obj))
			{
				return obj;
			}

			// Depth-first, in child index order: the first match in the deepest-first search order
			// wins, not the nearest by depth.
			var childrenCount = VisualTreeHelper.GetChildrenCount(obj);
			for (var i = 0; i < childrenCount; i++)
			{
				var child = VisualTreeHelper.GetChild(obj, i);

				child = FindVisualChild(child, predicate);
				if (child != null)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// 	Find first parent of type, if no parent found, returns null.  Walks up visual tree.
		/// </summary>
		/// <typeparam name="T"> Type of parent to find </typeparam>
		/// <param name="obj"> Child object to find parent of </param>
		/// <returns> First parent of type found </returns>
		public static T FindVisualParent<T>(this DependencyObject obj) where T : DependencyObject
		{
			return FindVisualParent(obj, parent => parent is T, false) as T;
		}

		/// <summary>
		/// 	Find first child of type, if no child found, returns null
		/// </summary>
		/// <typeparam name="T"> Type of child to find </typeparam>
		/// <param name="obj"> Parent object to find child of </param>
		/// <returns> First child of type found </returns>
		public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
		{
			return FindVisualChild(obj, child => child is T) as T;
		}
	}
}
