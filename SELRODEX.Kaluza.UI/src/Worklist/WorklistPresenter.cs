/*
 * Presents the analysis model's worklist to a view by wrapping each WorklistEntry in a
 * WorklistEntryWrapper through an UpdateableCollection, and computes context-menu text and
 * visibility from the current selection. The constructor builds the collection with no source.
 * OnLinked then points it at Model.Worklist and subscribes to model changes, and OnUnlinked undoes
 * both. Context-menu state is reset through ResetContextMenuMembers, which raises PropertyChanged
 * so bound UI re-reads its values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
  public class WorklistPresenter : BasePresenter, INotifyPropertyChanged
  {
    /// <summary>
    /// Fixed column positions of the worklist grid, readable from outside through the static
    /// properties below.
    /// </summary>
    private const int _IndexColumnIndex = 0;
    private const int _DataColumnIndex = 1;
    private const int _ProtocolColumnIndex = 2;
    private const int _ModifiedColumnIndex = 3;

    // Delegate generating that allows conversion between sourcelist and the wrapper
    public WorklistPresenter( MruManager mruManager )
    {
      // The engine is static, so only the first presenter constructed creates it and installs it
      // as DataSet.DisplayEngine; later instances reuse it.
      if( InterpreterEngine == null )
      {
        InterpreterEngine = new WorklistInterpreterEngine();
        DataSet.DisplayEngine = InterpreterEngine;
      }

      _FileInteraction = new FileInteraction( mruManager );

      // The source stays null until OnLinked. Entries are matched to wrappers by reference
      // identity, so two distinct entries with equal contents still get separate wrappers.
      _ObservableWorklist = new UpdateableCollection< WorklistEntry, WorklistEntryWrapper >( null,
                  ( entry, refEntry ) => Object.ReferenceEquals(entry, refEntry.Entry),
                  entry => new WorklistEntryWrapper( this, entry ) );

      // Puts the context-menu members into their "nothing highlighted" state before any view binds
      // to them.
      ResetContextMenuMembers();
    } // end constructor

    /// <summary>
    /// Casts the base model, so it throws InvalidCastException if the linked model is not an
    /// AnalysisModel.
    /// </summary>
    public new AnalysisModel Model
    {
      get{ return (AnalysisModel) base.Model; }
    }

    public new WorklistView View
    {
      get{ return (WorklistView) base.View; }
    }
    public static int IndexColumnIndex  { get { return _IndexColumnIndex; } }
    public static int DataColumnIndex   { get { return _DataColumnIndex; } }
    public static int ProtocolColumnIndex   { get { return _ProtocolColumnIndex; } }
    public static int ModifiedColumnIndex   { get { return _ModifiedColumnIndex; } }

    public MruManager MruManager
    {
      get{ return FileInteraction.MruManager; }
    }
    public FileInteraction FileInteraction
    {
      get { return _FileInteraction; }
    } // end property FileInteraction

    public UpdateableCollection< WorklistEntry, WorklistEntryWrapper > ObservableWorklist
    {
      get { return _ObservableWorklist; }
    } // end property ObservableWorklist



    public WorklistEntryWrapper HighlightedChildEntry { get; set; }   // The child entry the user right clicks on to summon the context menu
    public Point ContextMenuPopupPoint { get; set; }
    public int CompositeChildIndex { get; set; }
    public String UserDisplayableDataSetIndex { get; set; }
    

    /************
     Context Menu---------------------------------------------
     */

      //Stub out UI content requirements
    public String ClearDataSetText
    {
      get {
        // Plural text is used for several selected entries, or for one selected entry that is not
        // a protocol. For example, one selected protocol gives the singular text, and an empty
        // selection also falls through to the singular.
        if ( Model.Worklist.SelectedEntryCount > 1 )
          return Resources.Worklist_ContextMenu_ClearDataSets;

        if ( Model.Worklist.SelectedEntryCount == 1 )
        {
          if ( !Model.Worklist[Model.Worklist.SelectedEntryIndex].IsProtocol() )
            return Resources.Worklist_ContextMenu_ClearDataSets;
          else
            return Resources.Worklist_ContextMenu_ClearDataSet;
        }
        else // == 0
        {
          return Resources.Worklist_ContextMenu_ClearDataSet;
        }
      }
    }
    public String ClearProtocolText
    {
      get {
        if ( Model.Worklist.SelectedEntryCount > 1 )
          return Resources.Worklist_ContextMenu_ClearProtocols;
        else
          return Resources.Worklist_ContextMenu_ClearProtocol;
      }
    }
    public Boolean ShowReplaceProtocolContextMenuOption
    {
      // Offered only when every selected entry is classified as protocol-only.
      get { return ( WorklistUtilities.FindSelectionType( Model.Worklist.SelectedEntries ) == ListContent.ProtocolOnly ); }
    }
    public Boolean ShowReplaceCompensationContextMenuOptions
    {
      get {
        ListContent listContent = WorklistUtilities.FindSelectionType( Model.Worklist.SelectedEntries );
        // Hidden for any other ListContent classification of the selection.
        return ( listContent == ListContent.ProtocolOnly ||
                 listContent == ListContent.CompositeOnly ||
                 listContent == ListContent.Heterogeneous ||
                 listContent == ListContent.None );
      }
    }
    public Boolean ShowProtocolContextMenuOptions
    {
      get { return ( WorklistUtilities.FindSelectionType( Model.Worklist.SelectedEntries ) == ListContent.ProtocolOnly ); }
    }
    public Boolean ShowClearProtocolContextMenuOption
    {
      // -1 is the value ResetContextMenuMembers sets, so the option shows until a composite child
      // index is recorded.
      get{ return ( CompositeChildIndex == -1 ); }
    }

    /****-------------------------------------------------------
        * End context menu property stubs
        *************/


    protected override void OnLinked( EventArgs e )
    {
      // Binds the wrapper collection before subscribing, so the first ModelChanged sees it already
      // matching and does nothing.
      _ObservableWorklist.SourceCollection = Model.Worklist;
      Model.Changed += ModelChanged;
      base.OnLinked( e );
    } // end method OnLinked

    protected override void OnUnlinked( EventArgs e )
    {
      _ObservableWorklist.SourceCollection = null;
      Model.Changed -= ModelChanged;
      base.OnUnlinked( e );
    } // end method OnUnlinked

    private void ModelChanged(object sender, ModelChangedEventArgs e)
    {
      // Reassigns only when the model now holds a different worklist instance, so ordinary change
      // notifications do not replace the source.
      if( _ObservableWorklist.SourceCollection != this.Model.Worklist )
      {
        _ObservableWorklist.SourceCollection = this.Model.Worklist;
      }
    } // end method ModelChanged

    public bool SelectNextEntry( System.Windows.Input.FocusNavigationDirection direction )
    {
      if( Model.Worklist.Count == 0 )
      {
        return false;
      } // end if

      // Moves focus to the selection before it is changed, so keyboard navigation continues from
      // the list.
      View.FocusFirstSelected();

      int nextPosition;
      // With nothing selected, navigation starts at the first entry whatever the direction.
      if( Model.Worklist.SelectedEntryIndex == -1 && Model.Worklist.Count > 0)
      {
        nextPosition = 0;
      }
      else if( direction == System.Windows.Input.FocusNavigationDirection.Next )
      {
        // Wraps around: with 5 entries and index 4 selected, Next goes to 0.
        nextPosition = Model.Worklist.SelectedEntryIndex == ( Model.Worklist.Count - 1 ) ? 0 : ( Model.Worklist.SelectedEntryIndex + 1 );
      }
      else
      {
        // Wraps the other way: from index 0, Previous goes to Count - 1, for example 4 of 5.
        nextPosition = Model.Worklist.SelectedEntryIndex == 0 ? ( Model.Worklist.Count - 1 ) : ( Model.Worklist.SelectedEntryIndex - 1 );
      } // end if/else

      // Replaces the whole current selection with the single target entry and returns
      // SelectEntries' result.
      return Model.Worklist.SelectEntries( Model.Worklist.SelectedEntries, new List<WorklistEntry> { Model.Worklist[ nextPosition ] }, false );
    } // end method SelectNextEntry


    public event PropertyChangedEventHandler PropertyChanged;
    public void ResetContextMenuMembers()
    {
      HighlightedChildEntry = null;
      UserDisplayableDataSetIndex = string.Empty;
      CompositeChildIndex = -1;
      // (-1, -1) marks that no popup location has been recorded.
      ContextMenuPopupPoint = new Point( -1.0, -1.0 );

      OnChanged();
    }

    public void OnChanged()
    {
      if( PropertyChanged != null )
      {
        // An empty property name tells binding clients that every property may have changed.
        PropertyChanged( this, new PropertyChangedEventArgs( string.Empty ) );
      } // end if
    } // end method OnChanged
    private static WorklistInterpreterEngine InterpreterEngine;

    private UpdateableCollection<WorklistEntry, WorklistEntryWrapper> _ObservableWorklist;
    private FileInteraction _FileInteraction;
  } // end class WorklistPresenter
} // end namespace SELRODEX.Kaluza.UI.Worklist
