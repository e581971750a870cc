using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Utilities;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
	/// <summary>
	/// Interaction logic for CompletedBatchAssistiveView.xaml
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is exceedingly common in the View layer.")]
	public partial class CompletedBatchAssistiveView
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public CompletedBatchAssistiveView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// On BaseView Linked
		/// </summary>
        /// <param name="e">the event arguments</param>
		protected override void OnLinked(EventArgs e)
		{
			// Binds the view to itself so the XAML resolves its paths against this class.
			this.DataContext = this;

			base.OnLinked(e);
		}
	}
}
