/*
 * Shows the diagram unit that is currently selected for editing, and offers a tree of tag types
 * for creating new units. Selection events from the editor and the communicator all end up in the
 * SelectedUnit setter. That setter switches the type picker, the order field and HasModule on or
 * off, picks the matching type node, raises change notifications, and rebuilds the Constants,
 * Characters, Parameters, Inputs and Outputs lists from the editor. UpdateUnitTypeList builds the
 * type tree from each type's '|'-separated Directory, plus a root that lists every type. A click
 * on a tree node reaches SelectedUnitType through Node_OnSelected, and CreateUnitCommand reads
 * SelectedUnitType. Connection-point check boxes call back into the editor to add or delete jacks,
 * and the editor's jack events then update those boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using IxmeDex.Culture;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using IxmeDex.Jumps;
using IxmeDex.Models;
using Drawio;
using Drawio.Shapes;

namespace IxmeDex.ViewModels
{
        /// <summary>
        /// Selection changes from the editor, the communicator and the type tree go through
        /// SelectedUnit or SelectedUnitType, which keep the dependent flags and lists consistent.
        /// </summary>
        public class UnitViewModel : ViewModel
        {
                /// <summary>
                /// The editor supplies tag types, property lists, connection points and selection
                /// events, and it also receives every edit made here.
                /// </summary>
                private readonly Editor editor;

                /// <summary>
                /// Handed to every property and connection-point view model and to
                /// AssociationViewModel; it also raises the comm-device shape selection and
                /// debugger state events handled below.
                /// </summary>
                private readonly Communicator commDevice;

                /// <summary>
                /// Used once, lazily, to build CreateUnitCommand.
                /// </summary>
                private readonly ICommandCreator commander;

                /// <summary>
                /// True only while a unit is selected; IsEnabledOrder also requires that no
                /// debugger session is active.
                /// </summary>
                private bool isEnabledOrder = false;

                /// <summary>
                /// The node last clicked in the type tree, which may be a branch (Source null) or a
                /// type leaf; it is reset when the tree is rebuilt or the picker is disabled.
                /// </summary>
                private TagTypeNodeViewModel selectedTreeTypeNode = null;

                /// <summary>
                /// The type picker is enabled exactly when no unit is selected (see the
                /// SelectedUnit setter).
                /// </summary>
                private bool isEnabledUnitTypes = false;
                /// <summary>
                /// The node whose TagType CreateUnitCommand creates; null disables the command.
                /// </summary>
                private TagTypeNodeViewModel selectedUnitType = null;
                /// <summary>
                /// The wrapped tag whose data the lists show; null means no unit is selected.
                /// </summary>
                private TagViewModel selectedUnit = null;

                /// <summary>
                /// Stored without change notification.
                /// </summary>
                private ConnectionPointViewModel selectedInput = null;

                /// <summary>
                /// Back the public Can* properties, whose setters raise the notifications.
                /// </summary>
                private bool canChahgedInputs = false;
                private bool canAddInput = false;
                private bool canDelInput = false;

                /// <summary>
                /// Cleared before every list rebuild, so it never refers to a discarded view model.
                /// </summary>
                private PropertyViewModel selectedProperty = null;

                /// <summary>
                /// Backs HasModule; set from the selection and shape handlers as well as from the
                /// SelectedUnit setter.
                /// </summary>
                private bool hasModule = false;

                /// <summary>
                /// Empty when nothing is selected, otherwise the tag's ID as text.
                /// </summary>
                public string ID
                {
                        get
                        {
                                return selectedUnit == null ? string.Empty : selectedUnit.Tag.ID.ToString();
                        }
                }

                public string FullID
                {
                        get
                        {
                                // Uses Strings.ElementFormat with the type label and the ID;
                                // UpdateTagTypeAttributes re-raises it when that label may have
                                // changed.
                                return selectedUnit == null ? string.Empty : string.Format(Strings.ElementFormat, selectedUnit.Tag.UnitType.Label, selectedUnit.Tag.ID);
                        }
                }

                public bool IsEnabledOrder
                {
                        get
                        {
                                // Both a selected unit and an inactive debugger are needed; for
                                // example, with a unit selected and a debugger running this is
                                // false.
                                return isEnabledOrder && isEditiedOrder;
                        }
                }

                public string Order
                {
                        get
                        {
                                return selectedUnit == null ? string.Empty : selectedUnit.Tag.Order.ToString();
                        }
                        set
                        {
                                // Hands the entered text and the selected tag to the editor; no
                                // change notification is raised here.
                                editor.ChangeTagOrder(selectedUnit.Tag, value);
                        }
                }

                /// <summary>
                /// Tries the roots in collection order and returns the first non-null match, or
                /// null. UpdateTypeList adds the all-types root first, so it is searched before the
                /// directory branches.
                /// </summary>
                private TagTypeNodeViewModel FindUnitType(TemplTagType tagType)
                {
                        TagTypeNodeViewModel result = null;
                        foreach (var item in UnitTreeTypes)
                        {
                                result = item.Find(tagType) as TagTypeNodeViewModel;
                                if (result != null)
                                        break;
                        }

                        return result;
                }

                /// <summary>
                /// Creates a collapsed branch node with no type, hooks its selection, and attaches
                /// it at the root level when parent is null, otherwise under parent.
                /// </summary>
                private TagTypeNodeViewModel AddBranchType(TagTypeNodeViewModel parent, string name)
                {
                        TagTypeNodeViewModel result = new TagTypeNodeViewModel(name);
                        result.OnSelected += Node_OnSelected;
                        result.IsExpanded = false;

                        if (parent == null)
                        {
                                UnitTreeTypes.Add(result);
                        }
                        else
                        {
                                parent.Add(result);
                        }

                        return result;
                }

                /// <summary>
                /// Does an exact, case-sensitive name match among the roots (parent null) or among
                /// parent's children. It returns null when nothing matches or parent has no Nodes.
                /// The root search includes the all-types root, so a first directory segment equal
                /// to its label reuses that node.
                /// </summary>
                private TagTypeNodeViewModel FindInBranchType(TagTypeNodeViewModel parent, string name)
                {
                        TagTypeNodeViewModel result = null;

                        if (parent == null)
                        {
                                foreach (var item in UnitTreeTypes)
                                {
                                        if (item.Name.Equals(name))
                                        {
                                                result = item;
                                                break;
                                        }
                                }
                        }
                        else if (parent.Nodes != null)
                        {
                                foreach (var item in parent.Nodes)
                                {
                                        if (item.Name.Equals(name))
                                        {
                                                // A child that is not a TagTypeNodeViewModel yields
                                                // null here.
                                                result = item as TagTypeNodeViewModel;
                                                break;
                                        }
                                }
                        }

                        return result;
                }

                /// <summary>
                /// Refreshes the tree depth-first; leaves whose Nodes is null end the recursion.
                /// </summary>
                private void UpdateViewUnitTreeTypes(TagTypeNodeViewModel typeNode)
                {
                        if (typeNode.Nodes != null)
                        {
                                typeNode.UpdateViewNodes();

                                foreach (var item in typeNode.Nodes)
                                {
                                        UpdateViewUnitTreeTypes(item as TagTypeNodeViewModel);
                                }
                        }
                }

                /// <summary>
                /// Rebuilds the whole type tree from the editor's current types and discards all
                /// earlier node objects and their selection.
                /// </summary>
                public void UpdateUnitTypeList()
                {
                        List<TemplTagType> tagTypes = editor.GetTagTypes();

                        UnitTreeTypes.Clear();
                        // The previous selected node belongs to the discarded tree, so it is
                        // forgotten.
                        selectedTreeTypeNode = null;

                        // This root lists every type flat, whatever its Directory, and it is
                        // always the first root.
                        var tagTypeAll = new TagTypeNodeViewModel(Strings.AllTypes);
                        UnitTreeTypes.Add(tagTypeAll);
                        tagTypeAll.OnSelected += Node_OnSelected;
                        tagTypeAll.IsExpanded = false;

                        foreach (var item in tagTypes)
                        {
                                // A type without a Directory appears only under the all-types
                                // root.
                                if (item.Directory != null)
                                {
                                        // Splits on '|' and trims each segment; for example,
                                        // "Pumps | Valves" gives ["Pumps", "Valves"]. An empty
                                        // segment, as in "A||B", still becomes a branch named "".
                                        List<string> path = new List<string>(item.Directory.Split('|')).Select(a => a = a.Trim()).ToList();
                                        TagTypeNodeViewModel nodeBranch = null;
                                        for (int i = 0; i < path.Count(); i++)
                                        {
                                                // Existing branches are reused, so types that share
                                                // a directory prefix hang under the same nodes.
                                                TagTypeNodeViewModel nodeBranchTemp = FindInBranchType(nodeBranch, path[i]);
                                                if (nodeBranchTemp == null)
                                                {
                                                        nodeBranchTemp = AddBranchType(nodeBranch, path[i]);
                                                }

                                                nodeBranch = nodeBranchTemp;

                                                // The type leaf goes only under the deepest branch
                                                // of its path; for "Pumps | Valves" it sits under
                                                // Valves, not under Pumps.
                                                if (i == path.Count() - 1)
                                                {
                                                        var typeNode = new TagTypeNodeViewModel(item);
                                                        typeNode.OnSelected += Node_OnSelected;
                                                        nodeBranch.Add(typeNode);
                                                }
                                        }
                                }

                                // Every type also gets a separate leaf under the all-types root,
                                // including types already placed in a directory.
                                var allTypeNode = new TagTypeNodeViewModel(item);
                                allTypeNode.OnSelected += Node_OnSelected;
                                tagTypeAll.Add(allTypeNode);
                        }

                        // Points SelectedUnitType at the matching node of the new tree, because
                        // the old node object is no longer shown.
                        if (SelectedUnit != null)
                        {
                                SelectedUnitType = FindUnitType(SelectedUnit.Tag.UnitType);
                        }

                        // Notifies the collection first, then lets each node refresh its view of
                        // its children.
                        OnPropertyChanged("UnitTreeTypes");
                        foreach (var item in UnitTreeTypes)
                        {
                                UpdateViewUnitTreeTypes(item);
                        }
                }

                /// <summary>
                /// Keeps single selection across the whole tree by clearing the previous node's
                /// highlight before marking the new one.
                /// </summary>
                private void Node_OnSelected(object sender, Node e)
                {
                        if (selectedTreeTypeNode != null)
                                selectedTreeTypeNode.SetSelect(false);

                        e.SetSelect(true);

                        selectedTreeTypeNode = e as TagTypeNodeViewModel;

                        // A branch node has no Source, so picking it clears SelectedUnitType and
                        // CreateUnitCommand cannot execute.
                        if (selectedTreeTypeNode.Source != null)
                                SelectedUnitType = selectedTreeTypeNode;
                        else
                                SelectedUnitType = null;
                }

                /// <summary>
                /// Each old view model is unsubscribed before the list is cleared. With no unit
                /// selected the list stays empty.
                /// </summary>
                private void DoUpdateConstants()
                {
                        foreach (PropertyViewModel property in Constants) property.Unsubscribe();
                        Constants.Clear();

                        if (selectedUnit != null)
                        {
                                // Each pair gives the template property and its connected
                                // property, which are passed on to the view model.
                                foreach (PropertyKeyPair m_prop in editor.GetConstants(selectedUnit.Tag))
                                {
                                        Constants.Add(new ConstantViewModel(this, editor, commDevice, selectedUnit.Tag, m_prop.TemplProperty, m_prop.ConnProperty));
                                }
                        }
                }

                /// <summary>
                /// Same rebuild pattern as DoUpdateConstants, for characters.
                /// </summary>
                private void DoUpdateCharacters()
                {
                        foreach (PropertyViewModel property in Characters) property.Unsubscribe();
                        Characters.Clear();

                        if (selectedUnit != null)
                        {
                                foreach (PropertyKeyPair m_prop in editor.GetCharacters(selectedUnit.Tag))
                                {
                                        Characters.Add(new CharacterViewModel(this, editor, commDevice, selectedUnit.Tag, m_prop.TemplProperty, m_prop.ConnProperty));
                                }
                        }
                }

                /// <summary>
                /// Same rebuild pattern as DoUpdateConstants, for parameters.
                /// </summary>
                private void DoUpdateParameters()
                {
                        foreach (PropertyViewModel property in Parameters) property.Unsubscribe();
                        Parameters.Clear();

                        if (selectedUnit != null)
                        {
                                foreach (PropertyKeyPair m_prop in editor.GetParameters(selectedUnit.Tag))
                                {
                                        Parameters.Add(new ParameterViewModel(this, editor, commDevice, selectedUnit.Tag, m_prop.TemplProperty, m_prop.ConnProperty));
                                }
                        }
                }

                /// <summary>
                /// Rebuilds Inputs and Outputs together after unsubscribing all existing point view
                /// models.
                /// </summary>
                private void DoUpdateConnectionPoints()
                {
                        foreach (ConnectionPointViewModel point in Inputs.Concat(Outputs)) point.Unsubscribe();
                        Inputs.Clear();
                        Outputs.Clear();

                        if (selectedUnit != null)
                        {
                                List<ConnectionPoint> diagCPoints = editor.GetSelectedConnectionPoints(selectedUnit.Tag); //выбранные точки присоединения

                                foreach (ConnectionPoint c_point in editor.GetInputs(selectedUnit.Tag))
                                {
                                        // If the diagram already has this point selected, its
                                        // instance is used and the box starts checked; otherwise
                                        // the editor's point is used, unchecked. The next flag is
                                        // true when the point has no connection.
                                        // DoCheckedConnectionPoint is the callback for check
                                        // changes.
                                        ConnectionPoint findPoint = diagCPoints.Find(a => a.Equals(c_point));
                                        Inputs.Add(new ConnectionPointViewModel(this, editor, commDevice, findPoint ?? c_point, findPoint != null, !editor.HasConnection(c_point), DoCheckedConnectionPoint));
                                }

                                // Outputs follow the same matching rules as inputs.
                                foreach (ConnectionPoint c_point in editor.GetOutput(selectedUnit.Tag))
                                {
                                        ConnectionPoint findPoint = diagCPoints.Find(a => a.Equals(c_point));
                                        Outputs.Add(new ConnectionPointViewModel(this, editor, commDevice, findPoint ?? c_point, findPoint != null, !editor.HasConnection(c_point), DoCheckedConnectionPoint));
                                }
                        }
                }

                /// <summary>
                /// False while a debugger session is active (set by DoDebugerStateEvent); starts
                /// true.
                /// </summary>
                private bool isEditiedOrder = true;

                /// <summary>
                /// SelectedProperty is cleared first, because the property view models it could
                /// refer to are about to be replaced.
                /// </summary>
                private void DoUpdatePropertyLists()
                {
                        SelectedProperty = null;

                        DoUpdateConstants();

                        DoUpdateCharacters();

                        DoUpdateParameters();

                        DoUpdateConnectionPoints();
                }

                public ObservableCollection<TagTypeViewModel> UnitTypes { get; } = new ObservableCollection<TagTypeViewModel>();


                /// <summary>
                /// Holds the all-types root first, followed by the top-level directory branches in
                /// the order of first use.
                /// </summary>
                public ObservableCollection<TagTypeNodeViewModel> UnitTreeTypes { get; } = new ObservableCollection<TagTypeNodeViewModel>();

                /// <summary>
                /// Disabling the picker also closes the tree popup and drops the tree selection.
                /// Enabling it leaves both unchanged.
                /// </summary>
                public bool IsEnabledUnitTypes
                {
                        get
                        {
                                return isEnabledUnitTypes;
                        }
                        set
                        {
                                isEnabledUnitTypes = value;
                                OnPropertyChanged("IsEnabledUnitTypes");
                                if (isEnabledUnitTypes == false)
                                {
                                        // IsOpenTreeTypes is a plain auto-property, so its
                                        // notification is raised by hand here.
                                        IsOpenTreeTypes = false;
                                        OnPropertyChanged("IsOpenTreeTypes");

                                        if (selectedTreeTypeNode != null)
                                                selectedTreeTypeNode.SetSelect(false);

                                        selectedTreeTypeNode = null;
                                }
                        }
                }

                public TagTypeNodeViewModel SelectedUnitType
                {
                        get
                        {
                                return selectedUnitType;
                        }
                        set
                        {
                                selectedUnitType = value;
                                OnPropertyChanged("SelectedUnitType");
                        }
                }

                /// <summary>
                /// Raises no notification of its own; only the IsEnabledUnitTypes setter announces
                /// changes to it.
                /// </summary>
                public bool IsOpenTreeTypes { get; set; }

                public ObservableCollection<PropertyViewModel> Constants { get; } = new ObservableCollection<PropertyViewModel>();
                public ObservableCollection<PropertyViewModel> Characters { get; } = new ObservableCollection<PropertyViewModel>();
                public ObservableCollection<PropertyViewModel> Parameters { get; } = new ObservableCollection<PropertyViewModel>();

                /// <summary>
                /// The single point where a unit becomes selected or deselected. The handlers set
                /// it to null first and then, if a GenericTag is found, to a fresh TagViewModel.
                /// </summary>
                public TagViewModel SelectedUnit
                {
                        get
                        {
                                return selectedUnit;
                        }

                        set
                        {
                                // Assigned first because ID, FullID, Order and the list rebuild
                                // all read selectedUnit.
                                selectedUnit = value;

                                if (selectedUnit != null)
                                {
                                        // Selecting a unit clears any selected connection in the
                                        // association panel.
                                        if (AssViewModel.HasAss)
                                        {
                                                AssViewModel.SelectedConn = null;
                                        }

                                        // Setting IsEnabledUnitTypes to false here also clears
                                        // selectedTreeTypeNode, so a tree choice does not survive
                                        // the selection of a unit.
                                        IsEnabledUnitTypes = false;
                                        isEnabledOrder = true;
                                        HasModule = true;
                                }
                                else
                                {
                                        IsEnabledUnitTypes = true;
                                        isEnabledOrder = false;
                                        HasModule = false;
                                }

                                // Picks the type node in this order: the selected unit's type,
                                // then a tree leaf that is still selected, then null. For example,
                                // clicking leaf X and then a shape with no tag leaves
                                // SelectedUnitType at X.
                                if (value != null)
                                {
                                        SelectedUnitType = FindUnitType(value.Tag.UnitType);
                                }
                                else if (selectedTreeTypeNode?.Source != null)
                                {
                                        SelectedUnitType = selectedTreeTypeNode;
                                }
                                else
                                {
                                        SelectedUnitType = null;
                                }

                                // Notifications come after all state is set, and the lists are
                                // rebuilt last.
                                OnPropertyChanged("SelectedUnit");
                                OnPropertyChanged("ID");
                                OnPropertyChanged("FullID");
                                OnPropertyChanged("Order");
                                OnPropertyChanged("IsEnabledOrder");
                                DoUpdatePropertyLists();
                        }
                }

                /// <summary>
                /// Both lists are rebuilt on every change of SelectedUnit.
                /// </summary>
                public ObservableCollection<ConnectionPointViewModel> Inputs { get; } = new ObservableCollection<ConnectionPointViewModel>();
                public ObservableCollection<ConnectionPointViewModel> Outputs { get; } = new ObservableCollection<ConnectionPointViewModel>();

                /// <summary>
                /// Stored without change notification.
                /// </summary>
                public ConnectionPointViewModel SelectedInput
                {
                        get
                        {
                                return selectedInput;
                        }
                        set
                        {
                                selectedInput = value;
                        }
                }

                public bool CanChangedInputs
                {
                        get
                        {
                                return canChahgedInputs;
                        }
                        set
                        {
                                canChahgedInputs = value;
                                OnPropertyChanged("CanChangedInputs");
                        }
                }

                public bool CanAddInput
                {
                        get
                        {
                                return canAddInput;
                        }
                        set
                        {
                                canAddInput = value;
                                OnPropertyChanged("CanAddInput");
                        }
                }

                public bool CanDelInput
                {
                        get
                        {
                                return canDelInput;
                        }
                        set
                        {
                                canDelInput = value;
                                OnPropertyChanged("CanDelInput");
                        }
                }

                /// <summary>
                /// Callback from a point's check box. Checking adds an input or output jack;
                /// unchecking deletes the jack for that point. Points of any other type are
                /// ignored.
                /// </summary>
                private void DoCheckedConnectionPoint(object sender, CheckStateEventArgs e)
                {
                        ConnectionPointViewModel cpViewModel = (ConnectionPointViewModel)sender;
                        if (cpViewModel.connectionPoint.PointType == ConnectionPointType.Input)
                        {
                                if (e.Check)
                                        editor.AddInput(cpViewModel.connectionPoint);
                                else
                                        editor.DeleteJackForConnectionPoint(cpViewModel.connectionPoint);
                        }

                        if (cpViewModel.connectionPoint.PointType == ConnectionPointType.Output)
                        {
                                if (e.Check)
                                        editor.AddOutput(cpViewModel.connectionPoint);
                                else
                                        editor.DeleteJackForConnectionPoint(cpViewModel.connectionPoint);
                        }
                }

                /// <summary>
                /// Wraps the selected tag in a new TagViewModel, or deselects when the tag is null.
                /// </summary>
                private void DoSelectedUnit(object sender, SelectedUnitEventArgs e)
                {
                        if (e.SelectedTag != null)
                                SelectedUnit = new TagViewModel(e.SelectedTag);
                        else
                                SelectedUnit = null;
                }

                /// <summary>
                /// Finds the view model for the reported tag and template property in the list that
                /// matches its kind, and ignores the event if none is found. The connected property
                /// changes only between null and non-null: if both are non-null, the existing value
                /// stays even when it differs, but the view is still refreshed.
                /// </summary>
                private void DoSelectedProperty(object sender, SelectedPropertyEventArgs e)
                {
                        PropertyViewModel select_prop = null;

                        if (e.TemplProperty is TemplCharacter)
                        {
                                select_prop = Characters.FirstOrDefault(a => a.Tag.Equals(e.Tag) && a.TemplProperty.Equals(e.TemplProperty));
                        }

                        if (e.TemplProperty is TemplConstant)
                        {
                                select_prop = Constants.FirstOrDefault(a => a.Tag.Equals(e.Tag) && a.TemplProperty.Equals(e.TemplProperty));
                        }

                        if (e.TemplProperty is TemplParam)
                        {
                                select_prop = Parameters.FirstOrDefault(a => a.Tag.Equals(e.Tag) && a.TemplProperty.Equals(e.TemplProperty));
                        }

                        if (select_prop != null)
                        {
                                if (e.SelectedProperty == null && select_prop.ConnProperty != null)
                                {
                                        select_prop.ConnProperty = null;
                                }
                                else if (e.SelectedProperty != null && select_prop.ConnProperty == null)
                                {
                                        select_prop.ConnProperty = e.SelectedProperty;
                                }
                                select_prop.UpdateViewState();
                        }
                }

                public PropertyViewModel SelectedProperty
                {
                        get
                        {
                                return selectedProperty;
                        }
                        set
                        {
                                selectedProperty = value;
                                OnPropertyChanged("SelectedProperty");
                        }
                }

                /// <summary>
                /// Throws ArgumentNullException for any null dependency. It then subscribes to
                /// editor and communicator events, builds the type tree, and creates AssViewModel
                /// last with this instance.
                /// </summary>
                public UnitViewModel(Editor editor, Communicator commDevice, ICommandCreator commander)
                {
                        this.editor = editor ?? throw new ArgumentNullException("editor");
                        this.commander = commander ?? throw new ArgumentNullException("commander");
                        this.commDevice = commDevice ?? throw new ArgumentNullException("commDevice");

                        editor.OnSelectedUnit += DoSelectedUnit;
                        // Both plain selection and paste are handled the same way, by re-reading
                        // the editor's current selection.
                        editor.OnSelected += DoSelectedShape;
                        editor.OnPasted += DoSelectedShape;
                        editor.OnShapeAdded += DoAddedShape;
                        editor.OnShapesDeleted += DoDeletedShapes;

                        editor.OnSelectedProperty += DoSelectedProperty;

                        editor.OnJackAdded += DoAddedJack;
                        editor.OnJackDeleted += DoDeletedJack;

                        commDevice.OnSelectedCommDevShape += DoSelectedCommDevShape;
                        commDevice.OnDebugerState += DoDebugerStateEvent;

                        UpdateUnitTypeList();

                        AssViewModel = new AssociationViewModel(editor, commDevice, this);
                }

                /// <summary>
                /// Set only in the constructor; the SelectedUnit setter clears its SelectedConn,
                /// and the shape handlers reset its HasAss.
                /// </summary>
                public AssociationViewModel AssViewModel { get; }

                /// <summary>
                /// Set directly by the shape handlers as well as by SelectedUnit, so it can be true
                /// with no unit selected (an empty shape or a newly added shape).
                /// </summary>
                public bool HasModule
                {
                        get
                        {
                                return hasModule;
                        }
                        set
                        {
                                hasModule = value;
                                OnPropertyChanged(nameof(HasModule));
                        }
                }

                /// <summary>
                /// Deselects first, so with zero or several selected shapes the result is no unit
                /// and HasModule false. With exactly one shape: GenericTag data selects it; other
                /// data leaves HasModule false; no data sets HasModule true and clears the create
                /// tooltip.
                /// </summary>
                private void DoSelectedShape(object sender, EventArgs e)
                {
                        SelectedUnit = null;

                        if (editor.Selected.Count() == 1 && editor.Selected.First() != null)
                        {
                                object data = editor.Selected.First().Data;
                                if (data != null)
                                {
                                        if (data is GenericTag)
                                        {
                                                SelectedUnit = new TagViewModel(data as GenericTag);
                                        }
                                        else
                                        {
                                                HasModule = false;
                                        }
                                }
                                else
                                {
                                        HasModule = true;
                                        if (!string.IsNullOrEmpty(CreateUnitToolTip))
                                        {
                                                CreateUnitToolTip = null;
                                                OnPropertyChanged("CreateUnitToolTip");
                                        }
                                }
                        }
                }

                /// <summary>
                /// A GenericTag on the communicator's shape becomes the selected unit; anything
                /// else leaves nothing selected and HasModule false.
                /// </summary>
                private void DoSelectedCommDevShape(object sender, SelectedCommDevShapeEventArgs e)
                {
                        SelectedUnit = null;
                        if (e.SelectedShape != null && e.SelectedShape.Data is GenericTag)
                        {
                                SelectedUnit = new TagViewModel(e.SelectedShape.Data as GenericTag);
                        }
                        else
                        {
                                HasModule = false;
                        }
                }

                /// <summary>
                /// Any added shape deselects the unit. Jump sources and association shapes hide
                /// both the module and the association panels; any other shape sets HasModule true.
                /// </summary>
                private void DoAddedShape(object sender, ShapeEventArgs e)
                {
                        if (SelectedUnit != null)
                        {
                                SelectedUnit = null;
                        }

                        if (e.Shape is JumpSrcShape || e.Shape.Data is JmpAssociation)
                        {
                                HasModule = false;
                                AssViewModel.HasAss = false;
                        }
                        else
                        {
                                HasModule = true;
                        }
                }

                /// <summary>
                /// Only association shapes matter here. If at least one was deleted and the
                /// deletion was not executed, both the module and association panels are hidden
                /// once.
                /// </summary>
                private void DoDeletedShapes(object sender, ShapesDeletedEventArgs e)
                {
                        List<Shape> deletedNodes = e.DelList.FindAll(a => a.Data is JmpAssociation);

                        foreach (var item in deletedNodes)
                        {
                                if (!e.Executed)
                                {
                                        HasModule = false;
                                        AssViewModel.HasAss = false;
                                        return;
                                }
                        }
                }

                /// <summary>
                /// Finds the point view model for the new jack in Inputs or Outputs and sets its
                /// check to e.Executed. Jacks without data, or with no matching view model, are
                /// ignored.
                /// </summary>
                private void DoAddedJack(object sender, JackEventArgs e)
                {
                        if (e.Jack.Data == null)
                                return;

                        ConnectionPoint cp = e.Jack.Data as ConnectionPoint;
                        ConnectionPointViewModel cpViewModel = null;
                        if (cp.PointType == ConnectionPointType.Input)
                        {
                                cpViewModel = Inputs.FirstOrDefault(a => a.connectionPoint.Equals(cp));
                        }

                        if (cp.PointType == ConnectionPointType.Output)
                        {
                                cpViewModel = Outputs.FirstOrDefault(a => a.connectionPoint.Equals(cp));
                        }

                        if (cpViewModel != null)
                        {
                                cpViewModel.UpdateCheckState(e.Executed);
                        }
                }

                /// <summary>
                /// Mirror of DoAddedJack with the check inverted: an executed deletion unchecks the
                /// point, and an unexecuted one checks it.
                /// </summary>
                private void DoDeletedJack(object sender, JackEventArgs e)
                {
                        ConnectionPoint cp = e.Jack.Data as ConnectionPoint;
                        if (cp == null)
                                return;
                        ConnectionPointViewModel cpViewModel = null;
                        if (cp.PointType == ConnectionPointType.Input)
                        {
                                cpViewModel = Inputs.FirstOrDefault(a => a.connectionPoint.Equals(cp));
                        }

                        if (cp.PointType == ConnectionPointType.Output)
                        {
                                cpViewModel = Outputs.FirstOrDefault(a => a.connectionPoint.Equals(cp));
                        }

                        if (cpViewModel != null)
                        {
                                cpViewModel.UpdateCheckState(!e.Executed);
                        }
                }

                /// <summary>
                /// Filled in by the editor through the CanExecute callback of CreateUnitCommand,
                /// and cleared in DoSelectedShape.
                /// </summary>
                public string CreateUnitToolTip { get; private set; }

                private ICommand createUnitCommand = null;
                public ICommand CreateUnitCommand
                {
                        get
                        {
                                // Built once on first access. CanExecute is false while no type
                                // node is selected; otherwise the editor decides and may report a
                                // tooltip through the callback, which raises the notification.
                                return createUnitCommand ?? (createUnitCommand = commander.MakeCommand(
                                                 p => editor.CreateUnit(SelectedUnitType.TagType),
                                                 p => SelectedUnitType != null && editor.CreateUnit_CanExecute(SelectedUnitType.TagType, (a) => { CreateUnitToolTip = a; OnPropertyChanged("CreateUnitToolTip"); })));
                        }
                }

                /// <summary>
                /// Refreshes the label-dependent bindings only when the selected unit is of the
                /// changed type.
                /// </summary>
                public void UpdateTagTypeAttributes(TemplTagType tagType)
                {
                        if (selectedUnit != null && selectedUnit.Tag.UnitType.Equals(tagType))
                        {
                                OnPropertyChanged("FullID");
                                OnPropertyChanged("SelectedUnitType");
                        }
                }

                /// <summary>
                /// An active debugger makes isEditiedOrder false, which disables order editing
                /// through IsEnabledOrder.
                /// </summary>
                private void DoDebugerStateEvent(object sender, DebugerStateEventArgs e)
                {
                        isEditiedOrder = !e.ActiveFlag;
                        OnPropertyChanged("IsEnabledOrder");
                }
        }
}
