/*
 * Null-safe event raising helpers and a breadth-first walk over every node of a TreeView.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorleNo.Common.Base
{
	/// <summary>
	/// Same raising helpers as BrileRaBase, kept for code in this namespace.
	/// </summary>
	public class CyBasic
	{
		public static void RaiseEvent(EventHandler eventToRaise, object sender, EventArgs eventArgs, object eventLock)
		{
			EventHandler localToRaise;
			lock (eventLock)
			{
				localToRaise = eventToRaise;
			}

			if (null == localToRaise)
			{
				return;
			}

			localToRaise(sender, eventArgs);
		}

		public static void RaiseEvent<T>(EventHandler<T> eventToRaise, object sender, T eventArgs, object eventLock) where T : EventArgs
		{
			EventHandler<T> localToRaise;
			lock (eventLock)
			{
				localToRaise = eventToRaise;
			}

			if (null == localToRaise)
			{
				return;
			}

			localToRaise(sender, eventArgs);
		}

		/// <summary>
		/// A lazy iterator in which the list acts as a queue seeded with the roots, and each pass
		/// appends the head's children before yielding and removing it, so roots A and B, with C
		/// under A, give A, B, C; an empty tree yields nothing.
		/// </summary>
		public static IEnumerable<TreeNode> GetAllNodesInTree(TreeView tree)
		{
			List<TreeNode> theNodes = new List<TreeNode>();

			foreach (TreeNode aNode in tree.Nodes)
			{
				theNodes.Add(aNode);
			}

			while (theNodes.Count > 0)
			{
				foreach (TreeNode childNode in theNodes[0].Nodes)
				{
					theNodes.Add(childNode);
				}

				yield return theNodes[0];
				theNodes.RemoveAt(0);
			}

		}
	}
}
