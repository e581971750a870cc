/*
 * Code-behind for the batch error view; when linked, it becomes its own DataContext so that its
 * bindings resolve against the view itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	public partial class BatchErrorView : BaseView
	{
		public BatchErrorView()
		{
			InitializeComponent();
		}

		protected override void OnLinked(EventArgs e)
		{
			DataContext = this;
			base.OnLinked(e);
		}
	}
}
