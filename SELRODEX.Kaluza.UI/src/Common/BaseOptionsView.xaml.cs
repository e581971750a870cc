/*
 * Base class for option-page user controls. It follows the same link rules as the presenter, seen
 * from the view side, and makes the linked presenter the control's binding source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Common
{
    public class BaseOptionsView : UserControl
    {
        private BaseOptionsPresenter _Presenter;

        public BaseOptionsView()
        {
        }

        public BaseOptionsPresenter Presenter
        {
            get
            {
                if (!this.IsLinked)
                {
                    throw new InvalidOperationException("Presenter not linked.");
                }

                return this._Presenter;
            }
        }

        public void Link(BaseOptionsPresenter presenter)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            if (this.IsLinked)
            {
                throw new InvalidOperationException("View already linked.");
            }

            this._Presenter = presenter;
            // Setting DataContext is what lets the XAML bindings of derived views reach presenter
            // properties such as Sensitivity.
            this.DataContext = presenter;
        }

        public void Unlink()
        {
            if (this.IsLinked)
            {
                // DataContext is not cleared here, so existing bindings keep pointing at the old
                // presenter after Unlink.
                this._Presenter = null;
            }
        }

        public bool IsLinked
        {
            get
            {
                return !(null == this._Presenter);
            }
        }
    }
}
