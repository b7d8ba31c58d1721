/*
 * Keeps a logic-chain database in step with a drawing editor. Creating, deleting, cutting, pasting
 * and connecting shapes each builds a list of database commands next to the shape command, and
 * pushes them as one composite so that undo reverses both together. Copying replaces live tags,
 * connection points and associations on the copied shapes with packed objects, and paste rebuilds
 * new live objects from them. The modified flag follows the command stack through lastSaveCommand,
 * which Save records, and command callbacks raise the selection events for the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drawio;
using IxmeDex.Core;
using IxmeDex.DbAccess;
using IxmeDex.DOM;
using Shapes = Drawio.Shapes;

namespace IxmeDex.Models;

/// <summary>
/// Ties the base drawing editor to one document and its logic chain. All database commands that it
/// builds target the chain taken from document.Chain in the constructor.
/// </summary>
public class Editor : DrawingEditor
{
    private readonly Document document;
    /// <summary>
    /// The command that was current on the stack at the last Save. It is null when the save
    /// happened with nothing executed, or after a change made outside the stack (an import or a
    /// lock password). The IsModified setter compares the current command with it.
    /// </summary>
    private Command lastSaveCommand;

    public Document Document =>
        this.document;

    /// <summary>
    /// True when either this class's own flag or the base flag is set, so a change that the base
    /// marks by itself still shows.
    /// </summary>
    public override bool IsModified
    {
        get
        {
            return this.isModified || base.IsModified;
        }
        // The passed value is overridden in two cases, so that undo and redo back to the saved
        // point report an unmodified document.
        protected set
        {
            // If the saved command is no longer among the stack's commands, it can never be
            // current again, so the reference is dropped and the branches below no longer match
            // it.
            if (!base.CommandStack.Commands.Any((p) =>
            p == lastSaveCommand))
            {
                lastSaveCommand = null;
            }

            // Current is an index into Commands. A value of -1 means no command is executed.
            if (base.CommandStack.Current > -1)
            {
                // Standing on the saved command means the content matches what was saved, whatever
                // value was passed. Example: save at command 3, edit to 4, then undo to 3 gives
                // false.
                if (base.CommandStack.Commands[base.CommandStack.Current] == lastSaveCommand)
                {
                    this.isModified = false;
                }
                else
                {
                    this.isModified = value;
                }
            }
            else if (lastSaveCommand != null)
            {
                // Nothing is executed but a save point exists, so everything up to and past the
                // save has been undone and the document differs from it.
                this.isModified = true;
            }
            else
            {
                // No executed command and no save point: the requested value is taken as it is.
                this.isModified = value;
            }

            // Raised after every assignment, even when the flag did not change.
            base.RaiseModified();
        }
    }

    /// <summary>
    /// Own half of the modified flag. The getter combines it with base.IsModified.
    /// </summary>
    private bool isModified;

    /// <summary>
    /// Built over document.Data in the constructor. Every database check, query and value
    /// validation in this class goes through it.
    /// </summary>
    public readonly DatabaseService DBService;
    /// <summary>
    /// Chain of tags, constants and associations that this editor edits, taken once from
    /// document.Chain.
    /// </summary>
    private readonly LogicChain logicChain;
    /// <summary>
    /// A chain with no macro tag type belongs to the main document. Otherwise the document is a
    /// macro template, and paste and property checks add read-only and validity rules from that
    /// template.
    /// </summary>
    public bool IsMainDoc =>
        logicChain.MacroTagType == null;

    /// <summary>
    /// Raised from command callbacks, so a view follows undo and redo as well as the first run.
    /// </summary>
    public event EventHandler<SelectedUnitEventArgs> OnSelectedUnit;
    public event EventHandler<SelectedPropertyEventArgs> OnSelectedProperty;
    public event EventHandler<SelectedAssociationEventArgs> OnSelectedAssociation;
    /// <summary>
    /// Handed to the macro template commands and converters, which raise them when macro documents
    /// are added or removed.
    /// </summary>
    public event EventHandler<MacroDocumentEventArgs> OnMacroDocumentAdd;
    public event EventHandler<MacroDocumentEventArgs> OnMacroDocumentDel;

    private readonly IDialogService dialogService;
    public IDialogService DialogService =>
        this.dialogService;

    private readonly ILogService logService;
    public ILogService LogService =>
        this.logService;

    /// <summary>
    /// Choice returns one ShapeOperation per shape, with an allow flag. The CanExecute properties
    /// pass true as the fourth argument, and the operations pass false.
    /// </summary>
    private readonly ShapeDeleteStrategy deleteStrategy = new ShapeDeleteStrategy();
    private readonly ShapeCopyStrategy copyStrategy = new ShapeCopyStrategy();
    /// <summary>
    /// Connector inversions requested while DebugMode is on. They are applied to the graph when
    /// DebugMode is switched off.
    /// </summary>
    private List<DelayedGraphInversion> listGraphInvers = new List<DelayedGraphInversion>();

    /// <summary>
    /// Not checked for null in the constructor. TakeShape skips the push when it is null.
    /// </summary>
    private readonly Clipboard clipboard;
    public double ParameterSynchroLeft { get; set; }
    public double ParameterSynchroTop { get; set; }
    public double AssociationForceLeft { get; set; }
    public double AssociationForceTop { get; set; }
    public double AssociationSynchroLeft { get; set; }
    public double AssociationSynchroTop { get; set; }

    /// <summary>
    /// Throws ArgumentNullException for a null document, dialog service or log service. The
    /// clipboard may be null.
    /// </summary>
    public Editor(Document document, int cmdStackCapacity, IDialogService dialogService, ILogService logService, Clipboard clipboard)
        : base(document, cmdStackCapacity)
    {
        this.document = (document != null) ? document : throw new ArgumentNullException("document");
        this.dialogService = (dialogService != null) ? dialogService : throw new ArgumentNullException("dialogService");
        this.logService = (logService != null) ? logService : throw new ArgumentNullException("logService");
        this.DBService = new DatabaseService(document.Data);
        this.logicChain = document.Chain;
        // A log message that carries an object selects the shape on the active page whose Data
        // equals that object.
        this.logService.OnSelectMessage += this.OnSelectMessage;

        // Installs the logic-specific pen, font and shape policies that the CanChangePen methods
        // consult through Policy.
        Policy.Pen = new PenPolicyLogic();
        Policy.Font = new FontPolicyLogic();
        Policy.Shape = new ShapePolicyLogic();

        this.clipboard = clipboard;
    }

    /// <summary>
    /// With an empty selection the color may be changed. With a selection, one shape accepted by
    /// the pen policy is enough.
    /// </summary>
    public override bool CanChangePenColor()
    {
        if (this.selected.Count == 0)
        {
            return true;
        }
        else
        {
            return this.selected.Where(s => Policy.Pen.ColoredShapes(s)).Any();
        }
    }

    /// <summary>
    /// Unlike color and thickness, a style change needs every selected shape to accept it. Example:
    /// 3 selected and 2 styled gives false.
    /// </summary>
    public override bool CanChangePenStyle()
    {
        if (this.selected.Count == 0)
        {
            return true;
        }
        else
        {
            return this.selected.Where(s => Policy.Pen.StyledShapes(s)).ToList().Count == this.selected.Count;
        }
    }

    /// <summary>
    /// Same rule as for color: any selected shape that takes a thickness allows the change.
    /// </summary>
    public override bool CanChangePenThickness()
    {
        if (this.selected.Count == 0)
        {
            return true;
        }
        else
        {
            return this.selected.Where(s => Policy.Pen.ThicknessedShapes(s)).Any();
        }
    }

    /// <summary>
    /// The jack's Data must be a ConnectionPoint. The format receives the unit type label, the tag
    /// ID and the property label.
    /// </summary>
    protected override string GetJumpSourceText(Shapes.JackShape src)
    {
        ConnectionPoint cp = src.Data as ConnectionPoint;
        return string.Format(Culture.Strings.SourceJmpFormat, cp.Tag.UnitType.Label, cp.Tag.ID, cp.TemplProperty.Label);
    }

    /// <summary>
    /// Uses the same three values as the source text, with the target format string.
    /// </summary>
    protected override string GetJumpDestinationText(Shapes.JackShape src)
    {
        ConnectionPoint cp = src.Data as ConnectionPoint;
        return string.Format(Culture.Strings.TargetJmpFormat, cp.Tag.UnitType.Label, cp.Tag.ID, cp.TemplProperty.Label);
    }

    /// <summary>
    /// Refreshes a jump destination. Its first child must be a TextShape, which takes the source
    /// jump's caption. Its signs are rebuilt with one entry per connector in lstConn whose source
    /// jack sits on this destination, using the text of that connector's destination jack. The
    /// source jump then updates its own signs.
    /// </summary>
    public void UpdateSignsDestJump(Shapes.JumpDstShape jmp, List<Drawio.Shapes.ConnShape> lstConn)
    {
        (jmp.Childs[0] as Drawio.Shapes.TextShape).text = jmp.SrcJump.Caption;
        // Cleared first so that repeated calls do not add the same signs again.
        jmp.Captions.Clear();
        foreach (Drawio.Shapes.ConnShape conn in
            lstConn.FindAll(a => a.srcJack.Parent.Equals(jmp)))
            jmp.AddSign(GetJumpDestinationText(conn.dstJack));

        jmp.SrcJump.UpdateDestSigns();
    }


    /// <summary>
    /// The order matters. The base flag is cleared first, then the save point is recorded, and then
    /// the own setter runs. The setter finds the current command equal to lastSaveCommand, so the
    /// result is false.
    /// </summary>
    public void Save()
    {
        base.IsModified = false;

        if (base.CommandStack.Current > -1)
        {
            // Later undo and redo compare the current command with this one.
            this.lastSaveCommand = base.CommandStack.Commands[base.CommandStack.Current];
        }
        else
        {
            // A save with nothing executed leaves no save point. The setter then simply takes the
            // values it is given.
            this.lastSaveCommand = null;
        }

        this.IsModified = false;
    }

    /// <summary>
    /// Searches only the active page, taking the first shape whose Data equals data. A null
    /// argument or no match leaves the selection unchanged.
    /// </summary>
    private void SelectShapeByData(object data)
    {
        if (data == null)
        {
            return;
        }

        Shape shape = base.ActivePage.Shapes.Find(a => a.Data != null && a.Data.Equals(data));
        if (shape != null)
        {
            base.SelectShape(shape);
        }
    }

    /// <summary>
    /// Handler for the log service's OnSelectMessage. The message's object is passed as e.
    /// </summary>
    private void OnSelectMessage(object sender, object e)
    {
        SelectShapeByData(e);
    }

    /// <summary>
    /// Two passes. The delete strategy picks the shapes that may be removed, and the copy strategy,
    /// fed with those shapes, picks what is copied. The copy is built and packed before the delete
    /// command is pushed, so packing reads tags that still exist.
    /// </summary>
    public override PageFragment Cut()
    {
        List<Shape> shapes = deleteStrategy.Choice(this, this.logicChain, this.Selected.ToList(), false, this.logService)
            .Where(item => item.allow == true).Select(item => item.shape).ToList();

        // Nothing may be deleted: null is returned and no command is pushed.
        if (shapes.Count() == 0) return null;

        List<Shape> deeplist = copyStrategy.Choice(this, this.logicChain, shapes, false, this.logService)
            .Where(item => item.allow == true).Select(item => item.shape).ToList();

        // This call replaces the current selection with deeplist.
        PageFragment frag = DeepCopyFromActivePage(deeplist);

        // Packing rewrites Data on the shapes in frag.deepList, turning tags, points and
        // associations into packed objects.
        if (frag != null)
            PackedDataForDeepList(frag.deepList);

        // Descending _index. Example: indexes 2, 7, 5 become 7, 5, 2, the same order that Delete
        // uses.
        shapes.Sort((s1, s2) => -1 * s1._index.CompareTo(s2._index));

        DeleteShapesCommands(shapes, false);

        return frag;
    }

    /// <summary>
    /// True when the delete strategy, in check mode, allows at least one selected shape. The copy
    /// strategy is not consulted here.
    /// </summary>
    public override bool CutCanExecute
    {
        get
        {
            List<ShapeOperation> list = deleteStrategy.Choice(this, this.logicChain, this.Selected.ToList(), true, this.logService);

            return list.FindAll(a => a.allow == true).Any();
        }
    }

    /// <summary>
    /// Selects the given shapes and then asks the base for a copy. The selection is left as it is
    /// set here.
    /// </summary>
    private PageFragment DeepCopyFromActivePage(List<Shape> shapes)
    {
        base.SelectShapes(shapes.ToArray());
        return base.CreateCopy();
    }

    /// <summary>
    /// Converts live database objects on shapes into packed objects. List order matters: connection
    /// points, associations and jump associations look up packed tags and points already added to
    /// packData. So a connection point whose tag shape came later, or was not copied, keeps its
    /// live ConnectionPoint. Each if tests the current Data, which an earlier branch may already
    /// have replaced.
    /// </summary>
    private void PackedDataForDeepList(List<Shape> deepList)
    {
        List<object> packData = new List<object>();
        foreach (Shape s in deepList)
        {
            if (s.Data is GenericTag)
            {
                // The live tag is kept inside PackedTag.Tag. The lookups below compare against it.
                s.Data = new PackedTag(s.Data as GenericTag, logicChain);
                packData.Add(s.Data);
            }
            if (s.Data is ConnectionPoint)
            {
                ConnectionPoint _cp = s.Data as ConnectionPoint;
                // Several jacks can carry the same connection point. The first jack creates the
                // packed point and later jacks reuse it, so a paste maps them all to one new
                // ConnectionPoint.
                var packed = packData.Find(a => a is PackedConnectionPoint &&
                    (a as PackedConnectionPoint).Tag.Tag.Equals(_cp.Tag) &&
                    (a as PackedConnectionPoint).TemplProperty.Equals(_cp.TemplProperty));
                if (packed == null)
                {
                    var tag = packData.Find(a => a is PackedTag && (a as PackedTag).Tag.Equals(_cp.Tag));
                    if (tag != null)
                    {
                        s.Data = new PackedConnectionPoint(tag as PackedTag, _cp.TemplProperty);
                        packData.Add(s.Data);
                    }
                }
                else
                    s.Data = packed;
            }
            if (s.Data is Association)
            {
                Association _ass = s.Data as Association;
                var srcTag = packData.Find(a => a is PackedTag && (a as PackedTag).Tag.Equals(_ass.Source));
                var dstTag = packData.Find(a => a is PackedTag && (a as PackedTag).Tag.Equals(_ass.Destination));
                // Packed only when both end tags are in the list. Otherwise the connector keeps
                // its live Association.
                if (srcTag != null && dstTag != null)
                {
                    // Paste later resolves the two ends again through SrcOutLabel and DstInLabel
                    // on the new tags.
                    s.Data = new PackedAssociation(_ass, srcTag as PackedTag, _ass.SrcOut,
                        dstTag as PackedTag, _ass.DstIn, _ass.PrepFlags, _ass.QualityMask);
                }
            }
            // A jump association is packed only when an earlier jack in the list already produced
            // the packed point. Otherwise it keeps the live JmpAssociation.
            if (s.Data is JmpAssociation)
            {
                ConnectionPoint _cp = (s.Data as JmpAssociation).ConnectionPoint;
                var packed = packData.Find(a => a is PackedConnectionPoint &&
                    (a as PackedConnectionPoint).Tag.Tag.Equals(_cp.Tag) &&
                    (a as PackedConnectionPoint).TemplProperty.Equals(_cp.TemplProperty));
                if (packed != null)
                    s.Data = new PackedJmpAssociation(packed as PackedConnectionPoint);
            }
        }
    }

    /// <summary>
    /// True when the copy strategy, in check mode, allows at least one selected shape.
    /// </summary>
    public override bool CopyCanExecute
    {
        get
        {
            List<ShapeOperation> list = copyStrategy.Choice(this, this.logicChain, this.Selected.ToList(), true, this.logService);

            return list.FindAll(a => a.allow == true).Any();
        }
    }

    /// <summary>
    /// Unlike Cut, an empty choice still goes to DeepCopyFromActivePage. Whatever CreateCopy
    /// returns is returned, after packing when it is not null.
    /// </summary>
    public override PageFragment Copy()
    {
        List<Shape> shapes = copyStrategy.Choice(this, this.logicChain, this.Selected.ToList(), false, this.logService)
            .Where(item => item.allow == true).Select(item => item.shape).ToList();

        PageFragment frag = DeepCopyFromActivePage(shapes);

        if (frag != null)
            PackedDataForDeepList(frag.deepList);

        return frag;
    }

    /// <summary>
    /// Reorders the list in place so that shapes come after what they refer to. A jump destination
    /// follows its source jump, a jack or text on a jump destination follows that destination, and
    /// a connector follows a parent of its jacks. Only later items are searched. The index advances
    /// only when nothing moved, because a move shifts the next item into position i.
    /// </summary>
    private void FullCopySort(List<ShapePage> deepList)
    {
        for (int i = 0; i < deepList.Count;)
        {
            ShapePage item = deepList[i];
            bool moved = false;

            if (item.shape is Shapes.JumpDstShape)
            {
                for (int j = (i + 1); j < deepList.Count; j++)
                {
                    ShapePage nxt = deepList[j];
                    if (nxt.shape is Shapes.JumpSrcShape && nxt.shape.Equals((item.shape as Shapes.JumpDstShape).SrcJump))
                    {
                        // Inserting after j and then removing the first occurrence, which sits at
                        // i < j, leaves the item at j. Example: [D, x, S] with D after S becomes
                        // [x, S, D], and i stays 0 to look at x next.
                        deepList.Insert(j + 1, item);
                        deepList.Remove(item);
                        moved = true;
                        break;
                    }
                }
            }

            if (item.shape is Shapes.JackShape && (item.shape as Shapes.JackShape).Parent is Shapes.JumpDstShape)
            {
                for (int j = (i + 1); j < deepList.Count; j++)
                {
                    if (deepList[j].shape.Equals((item.shape as Shapes.JackShape).Parent))
                    {
                        deepList.Insert(j + 1, item);
                        deepList.Remove(item);
                        moved = true;
                        break;
                    }
                }
            }

            if (item.shape is Shapes.TextShape && (item.shape as Shapes.TextShape).Parent is Shapes.JumpDstShape)
            {
                for (int j = (i + 1); j < deepList.Count; j++)
                {
                    if (deepList[j].shape.Equals((item.shape as Shapes.TextShape).Parent))
                    {
                        deepList.Insert(j + 1, item);
                        deepList.Remove(item);
                        moved = true;
                        break;
                    }
                }
            }

            // The connector is moved behind the first later shape that is the parent of either of
            // its jacks. When it is reached again at its new place, it moves once more if the
            // other parent is still further on.
            if (item.shape is Drawio.Shapes.ConnShape)
            {
                Shapes.JackShape src_jack = (item.shape as Drawio.Shapes.ConnShape).srcJack;
                Shapes.JackShape dst_jack = (item.shape as Drawio.Shapes.ConnShape).dstJack;

                for (int j = (i + 1); j < deepList.Count; j++)
                {
                    ShapePage nxt = deepList[j];
                    if ((nxt.shape).Equals(src_jack.Parent) ||
                        (nxt.shape).Equals(dst_jack.Parent))
                    {
                        deepList.Insert(j + 1, item);
                        deepList.Remove(item);
                        moved = true;
                        break;
                    }
                }
            }

            // if no have moved element
            if (!moved)
                i++;
        }
    }

    /// <summary>
    /// Copies the whole document page by page. Each page becomes active, its top-level shapes (no
    /// parent, no group, not a hub) are selected and filtered by ShapeFullCopyStrategy, and the
    /// copies are recorded with their page. BindJumpsAfterCopyDocument runs once, after every page
    /// is copied. The list is then sorted so that tags precede what refers to them, and packed only
    /// after that, because packing looks up earlier tags.
    /// </summary>
    public List<ShapePage> FullCopy()
    {
        List<ShapePage> fullDeepList = new List<ShapePage>();
        foreach (Page p in Document.Pages)
        {
            // Changes the active page as a side effect, so the last page stays active afterwards.
            this.ActivePage = p;
            base.SelectShapes(p.Shapes.FindAll(a => a.Parent == null &&
                a.Group == null && !(a is Shapes.HubShape)).ToArray());
            List<Shape> shapes = new ShapeFullCopyStrategy().Choice(this, this.logicChain, this.Selected.ToList(), false, this.logService)
                .Where(item => item.allow == true).Select(item => item.shape).ToList();

            PageFragment frag = DeepCopyFromActivePage(shapes);
            if (frag != null)
                foreach (Shape s in frag.deepList)
                    fullDeepList.Add(new ShapePage { shape = s, page = p });

            // Clears the selection before the next page is copied.
            Unselect();
        }
        Document.BindJumpsAfterCopyDocument();

        FullCopySort(fullDeepList);
        List<Shape> deeplist = fullDeepList.Select(a => a.shape).ToList();
        PackedDataForDeepList(deeplist);
        return fullDeepList;
    }

    /// <summary>
    /// Runs in two phases. The first only checks each packed tag: a task tag must exist for a
    /// non-task tag, the unit type must exist in the template, and DBService must allow another tag
    /// of that type. The first failure logs a cancel warning and returns false. The second builds
    /// the shape paste command with tag, constant, character, parameter and association commands,
    /// and pushes them as one composite.
    /// </summary>
    private bool PasteFragment(PageFragment frag)
    {
        List<PackedTag> packTags = new List<PackedTag>();
        bool pasteRefused = false;

        foreach (Shape s in frag.deepList)
        {
            if (s.Data is PackedTag)
            {
                PackedTag sourceTag = s.Data as PackedTag;

                // A task tag itself passes. Any other tag needs a task tag already in the
                // document, even when the fragment brings one along.
                if (!sourceTag.Label.Equals(TemplTagType.TASK_LABEL) && !this.HasTaskTag)
                {
                    dialogService.ShowMessage(Culture.Strings.MessageErrorTaskNotFind, Core.ShowBoxButton.OK, Core.ShowBoxImage.Error);
                    pasteRefused = true;
                    break;
                }

                packTags.Add(sourceTag);
                // Matched by unit type label, not by template object.
                TemplTagType tagType = DBService.Data.Template.TemplTagTypes.Find(ee => ee.Label.Equals(sourceTag.UnitType.Label));
                if (tagType == null)
                {
                    this.logService.Error(this, $"{string.Format(Culture.Strings.InvalidUntypeError, sourceTag.UnitType.Label)} " +
                        $"{string.Format(Culture.Strings.TagNotTransferError, sourceTag.UnitType.Label, sourceTag.Tag.ID)}");
                    pasteRefused = true;
                    break;
                }

                ReasonFailureMessage reason = new ReasonFailureMessage();
                // Checked against the chain as it is now, before any tag from the fragment has
                // been created.
                if (!DBService.CanCreateTag(logicChain, tagType, reason))
                {
                    if (!string.IsNullOrEmpty(reason.Message))
                        logService.Error(this, reason.Message);
                    pasteRefused = true;
                    break;
                }
            }
        }

        if (pasteRefused)
        {
            logService.Warning(this, Culture.Strings.MessageWarningPasteCancel);
            return false;
        }

        // in order to not overlap order of one
        packTags.Sort(new PackedTagOrderComrarer());
        int maxOrder = 0;
        // An empty chain keeps maxOrder at 0, so numbering starts at 1.
        if (logicChain.Tags.Count > 0)
            maxOrder = logicChain.Tags.Max(a => a.Order);
        for (int i = 0; i < packTags.Count; i++)
            packTags[i].Order = (ushort)(maxOrder + 1 + i);

        List<Command> cmds = new List<Command>();
        {
            // Reused to collect tags in deepList order as they receive new live tags, so later
            // points and associations in the list can find them.
            packTags.Clear();
            try
            {
                // The shape paste command comes first in the composite, ahead of the database
                // commands for the same shapes.
                cmds.Add(this.CreatePasteFragmentCommand(frag));
                foreach (Shape s in frag.deepList)
                {
                    if (s.Data is PackedTag)
                    {
                        PackedTag pkt_tag = s.Data as PackedTag;
                        packTags.Add(pkt_tag);
                        // The packed data is dropped from the shape. The tag command receives the
                        // shape itself.
                        s.Data = null;
                        TemplTagType tag_type = DBService.Data.Template.TemplTagTypes.Find(a => a.Label.Equals(pkt_tag.UnitType.Label));
                        CreateTagCommand cmd_crtTag = DatabaseCmdCreator.CreateTag(this, logicChain, string.Empty, s, tag_type, pkt_tag.Order);
                        // Points the packed tag at the new live tag. Connection points and
                        // associations below reach it through the packed tag's Tag.
                        pkt_tag.Tag = cmd_crtTag.CurrentTag;
                        cmds.Add(cmd_crtTag);

                        foreach (PackedConstant cnst in pkt_tag.Constants)
                        {
                            TemplConstant templ_cnst = tag_type.TemplConstants.Find(a => a.Label.Equals(cnst.Label));
                            if (templ_cnst != null)
                            {
                                ConstantValue val;
                                // The task-number constant of a task is not copied. NewTaskNumber
                                // supplies a fresh value, so the pasted task does not repeat the
                                // source number.
                                if (templ_cnst.UnitType.Num == TemplTagType.TASK_TAG && templ_cnst.Num == TemplTagType.CONSTANT_TASK_NUM)
                                    val = new ConstantValue(DBService.NewTaskNumber(logicChain), templ_cnst.ConstantType.ConstantType);
                                else
                                    val = new ConstantValue(cnst.StringValue, cnst.ValueType);
                                // In a macro template document, a constant is pasted only if the
                                // template does not make it read-only and accepts its value.
                                // Otherwise it is dropped with a warning.
                                if (this.IsMainDoc ||
                                    (!this.IsMainDoc &&
                                    !this.DBService.CheckReadOnlyPropertyOnMacroTemplate(templ_cnst) &&
                                    this.DBService.ValidMacroTemplateConstantValue(this.logicChain, val, templ_cnst, this.logService)))
                                    cmds.Add(new CreateConstantCommand(this, DBService, logicChain, string.Empty, cmd_crtTag.CurrentTag, templ_cnst, val));
                                else
                                    this.logService.Warning(this, String.Format(Culture.Strings.ConstantDeleteWarning, cmd_crtTag.CurrentTag.UnitType.Label, templ_cnst.Label));
                            }
                        }

                        foreach (PackedCharacter chrt in pkt_tag.Characters)
                        {
                            TemplCharacter templ_crtr = tag_type.TemplCharacters.Find(a => a.Label.Equals(chrt.Label));
                            // Characters, like parameters, use only the read-only rule. A property
                            // whose label is missing in the target template is skipped without a
                            // message.
                            if (templ_crtr != null)
                                if (this.IsMainDoc ||
                                    (!this.IsMainDoc && !this.DBService.CheckReadOnlyPropertyOnMacroTemplate(templ_crtr)))
                                    cmds.Add(new CreateCharacterCommand(this, DBService, logicChain, string.Empty, cmd_crtTag.CurrentTag, templ_crtr, chrt.StringValue));
                        }

                        foreach (PackedParameter prmt in pkt_tag.Parameters)
                        {
                            TemplParam templ_prmt = tag_type.TemplParams.Find(a => a.Label.Equals(prmt.Label));
                            if (templ_prmt != null)
                                if (this.IsMainDoc ||
                                    (!this.IsMainDoc && !this.DBService.CheckReadOnlyPropertyOnMacroTemplate(templ_prmt)))
                                {
                                    DataValue val = new DataValue(prmt.StringValue, prmt.ValueType);
                                    cmds.Add(new CreateParameterCommand(this, DBService, logicChain, string.Empty, cmd_crtTag.CurrentTag, templ_prmt, val));
                                }
                        }
                    }

                    if (s.Data is PackedConnectionPoint)
                    {
                        PackedConnectionPoint pkt_cp = s.Data as PackedConnectionPoint;
                        // Found only if this point's tag shape came earlier in deepList and was
                        // therefore already added to packTags.
                        PackedTag tc = packTags.Find(a => a.Equals(pkt_cp.Tag));
                        CustomTemplProperty templ_prop = null;

                        // The input or output is resolved by label on the new tag's unit type. If
                        // it is not found, the shape keeps its PackedConnectionPoint.
                        if (pkt_cp.EntityKind == EntityKinds.Input)
                            templ_prop = pkt_cp.Tag.Tag.UnitType.TemplInputs.Find(a => a.Label.Equals(pkt_cp.Label));

                        if (pkt_cp.EntityKind == EntityKinds.Output)
                            templ_prop = pkt_cp.Tag.Tag.UnitType.TemplOutputs.Find(a => a.Label.Equals(pkt_cp.Label));

                        if (tc != null && templ_prop != null)
                            s.Data = new ConnectionPoint(tc.Tag, templ_prop);
                    }

                    if (s.Data is PackedAssociation)
                    {
                        PackedAssociation pkt_ass = s.Data as PackedAssociation;
                        // An association is created only when both end tags were pasted and both
                        // ends resolve by label. Otherwise no database association exists for the
                        // connector.
                        PackedTag src = packTags.Find(a => a.Equals(pkt_ass.Source));
                        PackedTag dst = packTags.Find(a => a.Equals(pkt_ass.Destination));

                        if (src != null && dst != null)
                        {
                            TemplOutput src_out = pkt_ass.Source.Tag.UnitType.TemplOutputs.Find(a => a.Label.Equals(pkt_ass.SrcOutLabel));
                            TemplInput dst_in = pkt_ass.Destination.Tag.UnitType.TemplInputs.Find(a => a.Label.Equals(pkt_ass.DstInLabel));

                            if (src_out != null && dst_in != null)
                            {
                                CreateAssociationCommand cmd_crtAss = DatabaseCmdCreator.CreateAssociation(
                                    this, logicChain, string.Empty, src.Tag, src_out, dst.Tag, dst_in);
                                s.Data = cmd_crtAss.CurrentAssociation;
                                cmds.Add(cmd_crtAss);
                                // Prep flags and quality mask are applied by separate commands
                                // after creation, inside the same composite.
                                cmds.Add(new ChangePrepFlagsCommand(this, DBService, logicChain, string.Empty, cmd_crtAss.CurrentAssociation, pkt_ass.PrepFlags));
                                cmds.Add(new ChangeQualityMaskCommand(this, DBService, logicChain, string.Empty, cmd_crtAss.CurrentAssociation, pkt_ass.QualityMask));
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A failed ID generation aborts before anything is pushed: the error is logged and
                // false returned. Any other exception is thrown again.
                if (exc is DatabaseGenerationIDExeption)
                {
                    this.logService.Error(this, exc.Message);
                    return false;
                }
                else
                    throw exc;
            }
        }

        // One composite, so a single undo removes the whole paste.
        DatabaseCompositeCommand cmd = new DatabaseCompositeCommand(
              this, Culture.Strings.CmdPasteFragment, cmds.ToArray());
        base.PushCommand(cmd);

        return true;
    }

    /// <summary>
    /// The pasted shapes are selected only when the paste went through.
    /// </summary>
    public override void Paste(PageFragment frag)
    {
        if (PasteFragment(frag))
            base.SelectShapes(frag.selList.ToArray());
    }

    /// <summary>
    /// The jack is labelled with the property label and carries the connection point as data. Its
    /// undo text names the property, the unit type and the tag ID.
    /// </summary>
    public Shapes.JackShape AddInput(ConnectionPoint connectionPoint)
    {
        return base.AddInput(connectionPoint.TemplProperty.Label, connectionPoint, string.Format(Culture.Strings.CmdAddInputConn,
            connectionPoint.TemplProperty.Label, connectionPoint.Tag.UnitType.Label, connectionPoint.Tag.ID));
    }

    /// <summary>
    /// Needs exactly one selected shape, and that shape may not itself be a jack.
    /// </summary>
    public bool AddInput_CanExecute()
    {
        return this.Selected.Count() == 1 && this.Selected.First() is not Shapes.JackShape;
    }

    public Shapes.JackShape AddOutput(ConnectionPoint connectionPoint)
    {
        return base.AddOutput(connectionPoint.TemplProperty.Label, connectionPoint, string.Format(Culture.Strings.CmdAddOutputConn,
            connectionPoint.TemplProperty.Label, connectionPoint.Tag.UnitType.Label, connectionPoint.Tag.ID));
    }

    public bool AddOutput_CanExecute()
    {
        return this.Selected.Count() == 1 && this.Selected.First() is not Shapes.JackShape;
    }

    /// <summary>
    /// Finds the unit shape on the active page whose Data equals the point's tag. Each child jack
    /// carrying this point is deleted by its own DeleteJack call with the same text. Always returns
    /// true, even when no shape or jack is found.
    /// </summary>
    public bool DeleteJackForConnectionPoint(ConnectionPoint connectionPoint)
    {
        Shape unitShape = base.ActivePage.Shapes.Find(a => a.Data != null && a.Data.Equals(connectionPoint.Tag));
        // Inputs use the input delete text. Every other point type uses the output text.
        string text = connectionPoint.PointType == ConnectionPointType.Input
            ? string.Format(Culture.Strings.CmdDelInputConn,
                connectionPoint.TemplProperty.Label, connectionPoint.Tag.UnitType.Label, connectionPoint.Tag.ID)
            : string.Format(Culture.Strings.CmdDelOutputConn,
            connectionPoint.TemplProperty.Label, connectionPoint.Tag.UnitType.Label, connectionPoint.Tag.ID);

        if (unitShape != null && unitShape.Childs != null)
        {
            List<Shape> connPoints = unitShape.Childs.FindAll(a => a.Data.Equals(connectionPoint));
            foreach (var item in connPoints)
                base.DeleteJack((Shapes.JackShape)item, text);
        }

        return true;
    }

    /// <summary>
    /// Data is either a ConnectionPoint or a JmpAssociation wrapping one. Anything else gives null.
    /// </summary>
    private ConnectionPoint ConnectionPointFromData(object data)
    {
        if (data is ConnectionPoint)
            return (ConnectionPoint)data;
        if (data is JmpAssociation)
            return ((JmpAssociation)data).ConnectionPoint;
        return null;
    }

    /// <summary>
    /// A jack without data, or one whose parent is a jump source, can never start a connection.
    /// Otherwise DBService decides for its connection point.
    /// </summary>
    public override bool CanBeginConnect(Drawio.Shapes.JackShape jack)
    {
        bool result = false;
        if (jack.Data != null)
        {
            if (jack.Parent == null || !(jack.Parent is Drawio.Shapes.JumpSrcShape))
            {
                ConnectionPoint connectionPoint = this.ConnectionPointFromData(jack.Data);
                result = this.DBService.CanBeginJackConnect(this.logicChain, connectionPoint);
            }
        }
        return result;
    }

    /// <summary>
    /// Both jacks need data, neither may sit on a jump source, and both must resolve to connection
    /// points. Only then does DBService judge the pair.
    /// </summary>
    public override bool CanConnect(Drawio.Shapes.JackShape beginJack, Drawio.Shapes.JackShape endJack)
    {
        bool result = false;
        if (beginJack.Data != null && endJack.Data != null)
        {
            if (beginJack.Parent == null ||
                !(beginJack.Parent is Drawio.Shapes.JumpSrcShape))
            {
                if (endJack.Parent == null ||
                    !(endJack.Parent is Drawio.Shapes.JumpSrcShape))
                {
                    ConnectionPoint srcConnectionPoint = this.ConnectionPointFromData(beginJack.Data);
                    ConnectionPoint dstConnectionPoint = this.ConnectionPointFromData(endJack.Data);
                    if (srcConnectionPoint != null && dstConnectionPoint != null)
                    {
                        result = this.DBService.CanJackConnect(this.logicChain, srcConnectionPoint, dstConnectionPoint);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Grouping is refused when any selected shape carries data, such as a unit or an association.
    /// </summary>
    public override bool GroupSelectedCanExecute
    {
        get
        {
            List<Shape> tags = selected.FindAll(a => a.Data != null);

            return base.GroupSelectedCanExecute && tags.Count == 0;
        }
    }

    /// <summary>
    /// Callback of a tag delete. Once the delete has run, the unit view is cleared. When Executed
    /// is false, the tag still held in the shape's Data is reported again.
    /// </summary>
    private void OnDeleteCmdUnit(object sender, CommandShapeEventArgs e)
    {
        if (e.Executed)
        {
            OnSelectedUnit?.Invoke(this, new SelectedUnitEventArgs(null));
        }
        else
        {
            OnSelectedUnit?.Invoke(this, new SelectedUnitEventArgs((GenericTag)e.CurrentShape.Data));
        }
    }

    /// <summary>
    /// Same pattern as for units, with the association held in the connector's Data.
    /// </summary>
    private void OnDeleteCmdAssociation(object sender, CommandShapeEventArgs e)
    {
        if (e.Executed)
        {
            OnSelectedAssociation?.Invoke(this, new SelectedAssociationEventArgs(null));
        }
        else
        {
            OnSelectedAssociation?.Invoke(this, new SelectedAssociationEventArgs((Association)e.CurrentShape.Data));
        }
    }

    /// <summary>
    /// Selects the owner shape both on run and on undo, but reports its tag only when the composite
    /// has run.
    /// </summary>
    private void OnCreateCmdUnit(object sender, CommandDatabaseCompositeEventArgs e)
    {
        if (e.Owner is Shape)
        {
            base.SelectShape((Shape)e.Owner);
        }
        if (e.Executed)
        {
            OnSelectedUnit?.Invoke(this, new SelectedUnitEventArgs((GenericTag)(e.Owner as Shape).Data));
        }
    }

    private void DoSelectConnShape(Association association)
    {
        this.SelectShapeByData(association);
    }

    /// <summary>
    /// The owner of an association composite is the new association. Its connector is found through
    /// Data.
    /// </summary>
    private void OnCreateCmdAssociation(object sender, CommandDatabaseCompositeEventArgs e)
    {
        DoSelectConnShape((Association)e.Owner);
    }

    /// <summary>
    /// After a prep-flags or quality-mask change, selects the connector and mirrors bit 0 of
    /// PrepFlags as its inversion. Example: flags 0x05 mean inverted and 0x04 mean not inverted. In
    /// debug mode the change is queued and applied when debug mode ends.
    /// </summary>
    private void OnUpdatedCmdAccociation(object sender, CommandAssociationEventArgs e)
    {
        DoSelectConnShape(e.CurrentAssociation);
        if (base.Selected.Any() && base.Selected.First() is Shapes.ConnShape)
        {
            if (!this.DebugMode)
            {
                base.SetConnectorInversion(base.ActivePage, base.Selected.First() as Shapes.ConnShape,
                    (e.CurrentAssociation.PrepFlags & 0x01) != 0);
            }
            else
            {
                listGraphInvers.Add(new DelayedGraphInversion
                {
                    page = base.ActivePage,
                    conn = base.Selected.First() as Shapes.ConnShape,
                    value = (e.CurrentAssociation.PrepFlags & 0x01) != 0
                });
            }
        }
    }

    private void OnWorkedCmdProperty(object sender, CommandPropertyEventArgs e)
    {
        OnSelectedProperty?.Invoke(this, new SelectedPropertyEventArgs(e.Tag, e.TemplProperty, e.Property));
    }

    /// <summary>
    /// Reports the unit only when exactly one shape holding a tag is selected.
    /// </summary>
    private void OnChangeOrderCmdUnit(object sender, CommandChangeTagOrderEventArgs e)
    {
        if (base.Selected.Count() == 1 && base.Selected.First().Data is GenericTag)
        {
            OnSelectedUnit?.Invoke(this, new SelectedUnitEventArgs(base.Selected.First().Data as GenericTag));
        }
    }

    /// <summary>
    /// Turns the selected shape into a unit of tagType. The composite holds a tag creation, the
    /// template defaults and, for a task, a new task number. It is pushed with OnCreateCmdUnit as
    /// callback. A non-task unit needs an existing task tag and otherwise shows an error dialog.
    /// </summary>
    public void CreateUnit(TemplTagType tagType)
    {
        if (tagType.Num != TemplTagType.TASK_TAG && !HasTaskTag)
        {
            dialogService.ShowMessage(Culture.Strings.MessageErrorTaskNotFind, Core.ShowBoxButton.OK, Core.ShowBoxImage.Error);
            return;
        }

        List<Command> cmds = new List<Command>();
        DatabaseCompositeCommand cmd = null;

        try
        {
            // CreateUnit_CanExecute demands exactly one selected shape. First throws on an empty
            // selection.
            Shape shape = base.Selected.First();
            CreateTagCommand cmd_crtTag = DatabaseCmdCreator.CreateTag(this, logicChain, string.Empty,
                shape, tagType, 0);
            cmds.Add(cmd_crtTag);
            cmds.AddRange(DatabaseCmdCreator.SetDefaultsForTag(this, logicChain, string.Empty, cmd_crtTag.CurrentTag));
            if (tagType.Num == TemplTagType.TASK_TAG)
            {
                // Found by Num, not by label. When the template has no such constant, the task is
                // created without a number.
                TemplConstant templ_cnst_number = tagType.TemplConstants.Find(a => a.Num == TemplTagType.CONSTANT_TASK_NUM);
                if (templ_cnst_number != null)
                    cmds.Add(DatabaseCmdCreator.CreateConstant(this, logicChain, string.Empty, cmd_crtTag.CurrentTag,
                        templ_cnst_number, new ConstantValue(DBService.NewTaskNumber(logicChain), templ_cnst_number.ConstantType.ConstantType)));
            }

            cmd = new DatabaseCompositeCommand(
                this, string.Format(Culture.Strings.CmdCreateTag, tagType.Label), shape, this.OnCreateCmdUnit, cmds.ToArray());
        }
        catch (Exception exc)
        {
            // A failed ID generation is logged and nothing is pushed. Other exceptions are thrown
            // again.
            if (exc is DatabaseGenerationIDExeption)
            {
                this.logService.Error(this, exc.Message);
                return;
            }
            else
                throw exc;
        }

        base.PushCommand(cmd);
    }

    /// <summary>
    /// The checks run in order and stop at the first failure, handing over its hint: one shape
    /// selected, no data on it, not rotated, and DBService allows another tag of this type.
    /// setHint(null) clears the hint on success. A failed database check with an empty reason sets
    /// no hint.
    /// </summary>
    public bool CreateUnit_CanExecute(TemplTagType tagType, SetHint setHint)
    {
        if (this.selected.Count() != 1)
        {
            setHint(Culture.Strings.ShapeMoreSelectedMessage);
            return false;
        }
        if (selected[0].Data != null)
        {
            setHint(Culture.Strings.ShapeHasDataMessage);
            return false;
        }
        if (selected[0].Angle != 0)
        {
            setHint(Culture.Strings.ShapeRotatedMessage);
            return false;
        }

        ReasonFailureMessage reason = new ReasonFailureMessage();
        if (!DBService.CanCreateTag(logicChain, tagType, reason))
        {
            if (!string.IsNullOrEmpty(reason.Message))
                setHint(reason.Message);
            return false;
        }

        setHint(null);
        return true;
    }

    public List<TemplTagType> GetTagTypes()
    {
        // The list from DBService is sorted in place by TemplTagTypeNameComparer before it is
        // returned.
        List<TemplTagType> lstTagTypes = DBService.GetAvaibleTagTypes(logicChain, logService);
        lstTagTypes.Sort(new TemplTagTypeNameComparer());
        return lstTagTypes;
    }

    public List<TemplMacroTagType> GetMacroTagTypes()
    {
        return DBService.GetAvaibleMacroTagTypes();
    }

    public List<PropertyKeyPair> GetConstants(GenericTag tag)
    {
        return DBService.GetConstants(logicChain, tag);
    }

    public List<PropertyKeyPair> GetCharacters(GenericTag tag)
    {
        return DBService.GetCharacters(logicChain, tag);
    }

    public List<PropertyKeyPair> GetParameters(GenericTag tag)
    {
        return DBService.GetParameters(logicChain, tag);
    }

    public List<ConnectionPoint> GetInputs(GenericTag tag)
    {
        return DBService.GetInputs(logicChain, tag);
    }

    public List<ConnectionPoint> GetOutput(GenericTag tag)
    {
        return DBService.GetOutputs(logicChain, tag);
    }

    /// <summary>
    /// A point counts as connected when the database has a connection on it, or when a jump source
    /// shape on the active page carries it as data.
    /// </summary>
    public bool HasConnection(ConnectionPoint cp)
    {
        return DBService.HasConnection(logicChain, cp) || base.ActivePage.Shapes.FindAll(a => a is Drawio.Shapes.JumpSrcShape && a.Data.Equals(cp)).Any();
    }

    /// <summary>
    /// Returns the connection points that have a jack on the tag's shape on the active page, in
    /// child order. The result is empty when the shape is not on this page.
    /// </summary>
    public List<ConnectionPoint> GetSelectedConnectionPoints(GenericTag tag)
    {
        List<ConnectionPoint> lstConnectionPoints = new List<ConnectionPoint>();

        Shape unitShape = base.ActivePage.Shapes.Find(a => a.Data != null && a.Data.Equals(tag));

        if (unitShape != null && unitShape.Childs != null)
        {
            foreach (Shape s in unitShape.Childs)
            {
                if (s is Shapes.JackShape && s.Data is ConnectionPoint)
                {
                    lstConnectionPoints.Add((ConnectionPoint)s.Data);
                }
            }
        }

        return lstConnectionPoints;
    }

    /// <summary>
    /// delshape func
    /// </summary>    
    private void DeleteShapesCommands(List<Shape> shapes, bool is_cut)
    {
        // Builds one composite for the given shapes. The undo text depends on the single shape's
        // kind, or is a fragment text for several shapes. Each shape then adds a tag or
        // association delete, and the base shape delete for all of them comes last. A task tag
        // that DBService says cannot be deleted aborts everything, and nothing is pushed.
        if (shapes.Count > 0)
        {
            string modName;

            if (shapes.Count == 1)
            {
                if (shapes[0].Data is GenericTag)
                {
                    modName = string.Format(is_cut ? Culture.Strings.CmdCutTag : Culture.Strings.CmdDeleteTag,
                        ((GenericTag)shapes[0].Data).UnitType.Label,
                        ((GenericTag)shapes[0].Data).ID);
                }
                else if (shapes[0].Data is Association)
                {
                    Association ass = shapes[0].Data as Association;
                    // Group associations use the relationship wording and others the connection
                    // wording. The format receives the output, source type, source ID, input,
                    // destination type and destination ID.
                    modName = string.Format(
                        this.DBService.IsGroupAssociation(ass)
                        ? (is_cut ? Culture.Strings.CmdCutRelationship : Culture.Strings.CmdDeleteRelationship)
                        : (is_cut ? Culture.Strings.CmdCutConnection : Culture.Strings.CmdDeleteConnection),
                        ass.SrcOut.Label,
                        ass.Source.UnitType.Label,
                        ass.Source.ID,
                        ass.DstIn.Label,
                        ass.Destination.UnitType.Label,
                        ass.Destination.ID);
                }
                else if (shapes[0] is Drawio.Shapes.JumpSrcShape)
                {
                    // For a jump source, the shape's Data is read as a ConnectionPoint.
                    ConnectionPoint jmpData = shapes[0].Data as ConnectionPoint;
                    modName = string.Format(is_cut ? Culture.Strings.CmdCutSrcJmp : Culture.Strings.CmdDelSrcJmp,
                        string.Format(Culture.Strings.SourceJmpFormat,
                        jmpData.Tag.UnitType.Label,
                        jmpData.Tag.ID, jmpData.TemplProperty.Label));
                }
                else
                {
                    modName = is_cut ? Culture.Strings.CmdCutShape : Culture.Strings.CmdDelShape;
                }
            }
            else
            {
                modName = is_cut ? Culture.Strings.CmdCutFragment : Culture.Strings.CmdDelFragment;
            }
            var cmds = new List<Command>();
            try
            {
                foreach (Shape item in shapes)
                {
                    if (item.Data != null)
                    {
                        if (item.Data is GenericTag)
                        {
                            // Only task tags are checked. Any other tag type is always given a
                            // delete command here.
                            if ((item.Data as GenericTag).UnitType.Num == TemplTagType.TASK_TAG &&
                                !this.DBService.CanDeleteTaskTag(logicChain, item.Data as GenericTag))
                            {
                                this.logService.Error(this, Culture.Strings.MessageErrorCannotDeleteTask);
                                return;
                            }

                            cmds.Add(DatabaseCmdCreator.DeleteTag(this, logicChain,
                                is_cut ? Culture.Strings.CmdCutTag : Culture.Strings.CmdDeleteTag,
                                item, OnDeleteCmdUnit));
                        }
                        if (item.Data is Association)
                        {
                            cmds.Add(DatabaseCmdCreator.DeleteAssociation(this, logicChain,
                                is_cut ? Culture.Strings.CmdCutAssociationNoName : Culture.Strings.CmdDelAssociationNoName,
                                item, OnDeleteCmdAssociation));

                            // When GetExcludedTemplProperty gives a TemplParam for the destination
                            // input, the main document recreates that parameter. Its value is the
                            // template default, or "0" without one, after CheckDataValue.
                            // DrawConnector does the reverse and deletes that parameter when it
                            // connects.
                            object templProperty = GetExcludedTemplProperty(((Association)item.Data).Destination, ((Association)item.Data).DstIn);
                            if (IsMainDoc && templProperty != null && templProperty is TemplParam)
                            {
                                DefaultItem property = Document.Data.Template.Defaults.Find(a => a.OwnerTempl.Equals(templProperty));
                                DataValue v = DBService.CheckDataValue(property != null ? property.Value : "0", logicChain,
                                    ((Association)item.Data).Destination, (TemplParam)templProperty);
                                cmds.Add(DatabaseCmdCreator.CreateParameter(this, logicChain, string.Empty,
                                    ((Association)item.Data).Destination, (TemplParam)templProperty, v));
                            }
                        }
                    }
                }

                // The shapes are selected before CreateDeleteCommand is built. That command comes
                // after the database deletes in the composite.
                this.SelectShapes(shapes.ToArray());
                cmds.Add(base.CreateDeleteCommand());
            }
            catch (Exception exc)
            {
                if (exc is DatabaseGenerationIDExeption)
                {
                    this.logService.Error(this, exc.Message);
                    return;
                }
                else
                    throw exc;
            }
            DatabaseCompositeCommand cmd = new DatabaseCompositeCommand(this, modName, cmds.ToArray());
            base.PushCommand(cmd);
        }
    }

    /// <summary>
    /// Deletes the allowed shapes in the selection, highest _index first.
    /// </summary>
    public override void Delete()
    {
        List<Shape> caseDeleting = deleteStrategy.Choice(this, this.logicChain,
            this.Selected.ToList(), false, this.logService)
            .Where(item => item.allow == true).OrderByDescending(item => item.shape._index).Select(item => item.shape).ToList();

        DeleteShapesCommands(caseDeleting, false);
    }

    /// <summary>
    /// The base must allow deletion first. Then at least one shape must pass the delete strategy in
    /// check mode.
    /// </summary>
    public override bool DeleteCanExecute
    {
        get
        {
            if (base.DeleteCanExecute)
            {
                List<ShapeOperation> list = deleteStrategy.Choice(this, this.logicChain, this.Selected.ToList(), true, this.logService);

                return list.FindAll(a => a.allow == true).Any();
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Creates one property according to the template kind. Constants are validated by
    /// CheckConstantValue and parameters by CheckDataValue, and a null result means the value is
    /// rejected, so nothing is pushed. Characters are not validated here.
    /// </summary>
    public void CreateProperty(GenericTag tag, CustomTemplProperty templProperty, object value)
    {
        Command cmd = null;

        try
        {
            if (templProperty.Kind == EntityKinds.Character)
            {
                cmd = DatabaseCmdCreator.CreateCharacter(this, logicChain, string.Format(Culture.Strings.CmdCreateCharacter, templProperty.Label, tag.UnitType.Label, tag.ID, value),
                    tag, (TemplCharacter)templProperty, value, OnWorkedCmdProperty);
            }

            if (templProperty.Kind == EntityKinds.Constant)
            {
                ConstantValue val = this.DBService.CheckConstantValue(value, logicChain, tag, templProperty, logService);
                if (val != null)
                {
                    // Lists the properties whose value depends on this constant. If there are any,
                    // the user must confirm, and each dependent parameter is rebuilt.
                    List<object> depended_props = this.DBService.GetConstantRefType(logicChain, tag, (TemplConstant)templProperty);

                    // Predefined constants (bool, value type, or a view with an enum or bit mask)
                    // use the change wording. Others use the create wording.
                    Command constantCmd = DatabaseCmdCreator.CreateConstant(this, logicChain,
                            string.Format(this.IsPreDefConstant((TemplConstant)templProperty) ? Culture.Strings.CmdChangeConstant : Culture.Strings.CmdCreateConstant, templProperty.Label, tag.UnitType.Label, tag.ID, this.DBService.PropertyToString(templProperty, val)),
                            tag, (TemplConstant)templProperty, val, OnWorkedCmdProperty);

                    if (depended_props.Count > 0)
                    {
                        // Declining cancels the whole change and reports the tag again, so the
                        // view shows its unchanged state.
                        if (this.DialogService.ShowMessage(Culture.Strings.MessageWarningAutoCorrect, Core.ShowBoxButton.YesNo, Core.ShowBoxImage.Warning) != Core.ShowMessageResult.Yes)
                        {
                            OnSelectedUnit?.Invoke(this, new SelectedUnitEventArgs(tag));
                            return;
                        }
                        List<Command> builder = new List<Command>
                        {
                            constantCmd
                        };
                        foreach (object property in depended_props)
                        {
                            Command _cmd = null;
                            if (property is Parameter)
                            {
                                DataValue val_param;
                                try
                                {
                                    // The constant's value, converted to a byte, is used as the
                                    // parameter's ValueTypes. If rebuilding throws, the parameter
                                    // becomes 0 of that type.
                                    val_param = DBService.BuildDataValue(
                                        (property as Parameter).Value, (ValueTypes)Convert.ToByte(val),
                                        logicChain, tag, (property as Parameter).TemplProperty);
                                }
                                catch
                                {
                                    val_param = new DataValue(0, (ValueTypes)Convert.ToByte(val));
                                }
                                if (val_param != null)
                                    _cmd = DatabaseCmdCreator.UpdateParameter(this, logicChain, string.Empty,
                                                property as Parameter, val_param, OnWorkedCmdProperty);
                            }

                            if (_cmd != null)
                                builder.Add(_cmd);
                        }

                        // The constant and the parameter updates go into one composite, so they
                        // undo together.
                        cmd = new DatabaseCompositeCommand(this,
                            string.Format(this.IsPreDefConstant((TemplConstant)templProperty) ? Culture.Strings.CmdChangeConstant : Culture.Strings.CmdCreateConstant, templProperty.Label, tag.UnitType.Label, tag.ID, this.DBService.PropertyToString(templProperty, val)),
                            builder.ToArray());
                    }
                    else
                        cmd = constantCmd;
                }
            }

            if (templProperty.Kind == EntityKinds.Parameter)
            {
                DataValue val = DBService.CheckDataValue(value, logicChain, tag, templProperty, logService);
                if (val != null)
                    cmd = DatabaseCmdCreator.CreateParameter(this, logicChain,
                        string.Format(Culture.Strings.CmdCreateParameter, templProperty.Label, tag.UnitType.Label, tag.ID, DBService.PropertyToString(templProperty, val)),
                        tag, (TemplParam)templProperty, val, OnWorkedCmdProperty);
            }
        }
        catch (Exception exc)
        {
            if (exc is DatabaseGenerationIDExeption)
            {
                this.logService.Error(this, exc.Message);
                return;
            }
            else
                throw exc;
        }

        if (cmd != null)
            base.PushCommand(cmd);
    }

    /// <summary>
    /// A command is pushed only when the value really changes. A character is compared as given,
    /// while constants and parameters are compared after validation. property must match
    /// templProperty.Kind, because it is cast with as to Character, Constant or Parameter.
    /// </summary>
    public void UpdateProperty(CustomTemplProperty templProperty, object property, object value)
    {
        Command cmd = null;

        if (templProperty.Kind == EntityKinds.Character && !(property as Character).Value.Equals(value))
        {
            cmd = DatabaseCmdCreator.UpdateCharacter(this, logicChain, string.Format(Culture.Strings.CmdChangeCharacter,
                templProperty.Label, (property as Character).Tag.UnitType.Label, (property as Character).Tag.ID, value),
                property as Character, value, OnWorkedCmdProperty);
        }

        if (templProperty.Kind == EntityKinds.Constant)
        {
            ConstantValue val = DBService.CheckConstantValue(value, logicChain, (property as Constant).Tag, templProperty, logService);

            if (val != null && !(property as Constant).Value.Equals(val))
            {
                Command constantCmd = DatabaseCmdCreator.UpdateConstant(this, logicChain, string.Format(Culture.Strings.CmdChangeConstant,
                    templProperty.Label, (property as Constant).Tag.UnitType.Label, (property as Constant).Tag.ID, this.DBService.PropertyToString(templProperty, val)),
                    property as Constant, val, OnWorkedCmdProperty);
                // Dependent parameters are handled as in CreateProperty: the user confirms, then
                // all changes go into one composite.
                List<object> depended_props = this.DBService.GetConstantRefType(logicChain, (property as Constant).Tag, (TemplConstant)templProperty);
                if (depended_props.Count > 0)
                {
                    if (this.DialogService.ShowMessage(Culture.Strings.MessageWarningAutoCorrect, Core.ShowBoxButton.YesNo, Core.ShowBoxImage.Warning) != Core.ShowMessageResult.Yes)
                    {
                        OnSelectedUnit?.Invoke(this, new SelectedUnitEventArgs((property as Constant).Tag));
                        return;
                    }
                    List<Command> builder = new List<Command>
                    {
                        constantCmd
                    };
                    foreach (object ptr in depended_props)
                    {
                        Command _cmd = null;
                        if (ptr is Parameter)
                        {
                            DataValue val_param;
                            try
                            {
                                val_param = DBService.BuildDataValue(
                                    (ptr as Parameter).Value, (ValueTypes)Convert.ToByte(val),
                                    logicChain, (property as Constant).Tag, (ptr as Parameter).TemplProperty);
                            }
                            catch
                            {
                                val_param = new DataValue(0, (ValueTypes)Convert.ToByte(val));
                            }
                            if (val_param != null)
                                _cmd = DatabaseCmdCreator.UpdateParameter(this, logicChain, string.Empty,
                                            ptr as Parameter, val_param, OnWorkedCmdProperty);
                        }

                        if (_cmd != null)
                            builder.Add(_cmd);
                    }
                    cmd = new DatabaseCompositeCommand(this,
                        string.Format(this.IsPreDefConstant((TemplConstant)templProperty) ? Culture.Strings.CmdChangeConstant : Culture.Strings.CmdCreateConstant, templProperty.Label, (property as Constant).Tag.UnitType.Label, (property as Constant).Tag.ID, this.DBService.PropertyToString(templProperty, val)),
                        builder.ToArray());
                }
                else
                    cmd = constantCmd;
            }
        }

        if (templProperty.Kind == EntityKinds.Parameter)
        {
            DataValue val = this.DBService.CheckDataValue(value, logicChain, (property as Parameter).Tag, templProperty, logService);
            if (val != null)
            {
                // A validated value of another data type is refused with an error instead of
                // changing the parameter's type.
                if ((property as Parameter).Value.DataType != val.DataType)
                {
                    logService.Error(this, Culture.Strings.ParameterTypeNoMatchError);
                }
                else if (!(property as Parameter).Value.Equals(val))
                {
                    cmd = DatabaseCmdCreator.UpdateParameter(this, logicChain, string.Format(Culture.Strings.CmdChangeParameter,
                        templProperty.Label, (property as Parameter).Tag.UnitType.Label, (property as Parameter).Tag.ID, this.DBService.PropertyToString(templProperty, val)),
                        property as Parameter, val, OnWorkedCmdProperty);
                }
            }
        }

        if (cmd != null)
            base.PushCommand(cmd);
    }

    /// <summary>
    /// Removes one property. A constant can be removed only if 0 is a valid value for it, and its
    /// dependent parameters are then rebuilt with ValueTypes 0, not from the constant's value.
    /// </summary>
    public void DeleteProperty(CustomTemplProperty templProperty, object property)
    {
        Command cmd = null;

        if (templProperty.Kind == EntityKinds.Character)
        {
            cmd = DatabaseCmdCreator.DeleteCharacter(this, logicChain, string.Format(Culture.Strings.CmdDelCharacter, templProperty.Label, (property as Character).Tag.UnitType.Label, (property as Character).Tag.ID),
                property as Character, OnWorkedCmdProperty);
        }

        if (templProperty.Kind == EntityKinds.Constant)
        {
            if (this.DBService.CheckConstantValue(0, logicChain, (property as Constant).Tag, templProperty, logService) != null)
            {
                // A predefined constant shows as a change to 0, converted to the constant's type.
                // Any other constant shows as a delete.
                string preview_descr = this.IsPreDefConstant((TemplConstant)templProperty)
                        ? string.Format(Culture.Strings.CmdChangeConstant, templProperty.Label, (property as Constant).Tag.UnitType.Label, (property as Constant).Tag.ID, ConstantValue.ConvertToType(0, (templProperty as TemplConstant).ConstantType.ConstantType))
                        : string.Format(Culture.Strings.CmdDelConstant, templProperty.Label, (property as Constant).Tag.UnitType.Label, (property as Constant).Tag.ID);
                Command constantCmd = DatabaseCmdCreator.DeleteConstant(this, logicChain, preview_descr,
                    property as Constant, OnWorkedCmdProperty);

                List<object> depended_props = this.DBService.GetConstantRefType(logicChain, (property as Constant).Tag, (TemplConstant)templProperty);

                if (depended_props.Count > 0)
                {
                    if (this.DialogService.ShowMessage(Culture.Strings.MessageWarningAutoCorrect, Core.ShowBoxButton.YesNo, Core.ShowBoxImage.Warning) != Core.ShowMessageResult.Yes)
                    {
                        OnSelectedUnit?.Invoke(this, new SelectedUnitEventArgs((property as Constant).Tag));
                        return;
                    }
                    List<Command> builder = new List<Command>
                    {
                        constantCmd
                    };
                    foreach (object ptr in depended_props)
                    {
                        Command _cmd = null;
                        if (ptr is Parameter)
                        {
                            DataValue val_param;
                            try
                            {
                                val_param = DBService.BuildDataValue(
                                    (ptr as Parameter).Value, 0,
                                    logicChain, (property as Constant).Tag, (ptr as Parameter).TemplProperty);
                            }
                            catch
                            {
                                // When rebuilding throws, the parameter becomes 0 with ValueTypes
                                // 0.
                                val_param = new DataValue(0, 0);
                            }
                            if (val_param != null)
                                _cmd = DatabaseCmdCreator.UpdateParameter(this, logicChain, string.Empty,
                                            ptr as Parameter, val_param, OnWorkedCmdProperty);
                        }
                        if (_cmd != null)
                            builder.Add(_cmd);
                    }
                    cmd = new DatabaseCompositeCommand(this, preview_descr, builder.ToArray());
                }
                else
                    cmd = constantCmd;
            }
        }

        if (templProperty.Kind == EntityKinds.Parameter)
        {
            cmd = DatabaseCmdCreator.DeleteParameter(this, logicChain, string.Format(Culture.Strings.CmdDelParameter, templProperty.Label, (property as Parameter).Tag.UnitType.Label, (property as Parameter).Tag.ID),
                property as Parameter, OnWorkedCmdProperty);
        }

        if (cmd != null)
            base.PushCommand(cmd);
    }

    public List<EnumItem> GetEnumForProperty(CustomTemplProperty templProperty)
    {
        return DBService.GetEnumForProperty(templProperty);
    }

    /// <summary>
    /// Creates a database association and the connector shape in one composite. A drag may start at
    /// either end: if the start is an input, the points are swapped so that src_cp is the output.
    /// Example: dragging from input A to output B gives the association B to A.
    /// </summary>
    public override Shapes.ConnShape DrawConnector(Shapes.JackShape src, Shapes.JackShape dst, Shapes.TargetConnector tc)
    {
        if (src == null || dst == null)
            return null;

        ConnectionPoint src_cp = this.ConnectionPointFromData(src.Data);
        ConnectionPoint dst_cp = this.ConnectionPointFromData(dst.Data);
        // An end without a connection point returns null, and nothing is pushed.
        if (src_cp == null || dst_cp == null)
            return null;
        if (src_cp.PointType == ConnectionPointType.Input)
        {
            ConnectionPoint tmp = dst_cp;
            dst_cp = src_cp;
            src_cp = tmp;
        }

        List<Command> cmds = new List<Command>();

        object excludedProperty = GetExcludedProperty(dst_cp.Tag, dst_cp.TemplProperty);
        if (excludedProperty != null && excludedProperty is Parameter)
        {
            // Only an explicit No cancels. Any other answer queues the deletion of the excluded
            // parameter ahead of the association.
            if (dialogService.ShowMessage(string.Format(Culture.Strings.MessageWarningDelParameter,
                dst_cp.TemplProperty.Label, ((Parameter)excludedProperty).TemplProperty.Label), Core.ShowBoxButton.YesNo, Core.ShowBoxImage.Warning) == Core.ShowMessageResult.No)
                return null;

            cmds.Add(DatabaseCmdCreator.DeleteParameter(this, logicChain, string.Empty, (Parameter)excludedProperty));
        }

        CreateAssociationCommand cmd_crtAss;
        try
        {
            cmd_crtAss = DatabaseCmdCreator.CreateAssociation(
                    this, logicChain, string.Empty, src_cp.Tag, (TemplOutput)src_cp.TemplProperty,
                    dst_cp.Tag, (TemplInput)dst_cp.TemplProperty);
        }
        catch (Exception exc)
        {
            if (exc is DatabaseGenerationIDExeption)
            {
                this.logService.Error(this, exc.Message);
                return null;
            }
            else
                throw exc;
        }
        cmds.Add(cmd_crtAss);

        // The shape command still receives the original jacks, not the swapped points.
        Drawio.Commands.AddConnCommand cmd_addConn = base.MakeConnectorCommand(src, dst, this.GetConnectorType(src, dst), tc);
        // The connector's Data is the new association. OnCreateCmdAssociation finds the connector
        // by it.
        cmd_addConn.Connector.Data = cmd_crtAss.CurrentAssociation;
        cmds.Add(cmd_addConn);

        string modName = this.DBService.IsGroupConnectionPoint(src_cp) ? Culture.Strings.CmdCreateRelationship : Culture.Strings.CmdCreateConnection;

        DatabaseCompositeCommand cmd = new DatabaseCompositeCommand(this, string.Format(modName,
            src_cp.TemplProperty.Label, src_cp.Tag.UnitType.Label, src_cp.Tag.ID,
            dst_cp.TemplProperty.Label, dst_cp.Tag.UnitType.Label, dst_cp.Tag.ID), cmd_crtAss.CurrentAssociation, OnCreateCmdAssociation, cmds.ToArray());
        base.PushCommand(cmd);

        return cmd_addConn.Connector;
    }

    /// <summary>
    /// Dashed for group connection points, standard otherwise. Throws ArgumentNullException when
    /// the source jack carries no connection point.
    /// </summary>
    protected override Drawio.Shapes.ConnectorType GetConnectorType(Shapes.JackShape src, Shapes.JackShape dst)
    {
        ConnectionPoint src_cp = this.ConnectionPointFromData(src.Data);
        if (src_cp == null)
        {
            throw new ArgumentNullException("src_cp");
        }
        else if (!this.DBService.IsGroupConnectionPoint(src_cp))
        {
            return Drawio.Shapes.ConnectorType.Standard;
        }
        else
        {
            return Drawio.Shapes.ConnectorType.Dash;
        }
    }

    /// <summary>
    /// The undo text shows the association ID and the new mask. The callback reselects the
    /// connector and refreshes its inversion.
    /// </summary>
    public void ChangeQualityMask(Association association, ushort qualityMask)
    {
        Command cmd = DatabaseCmdCreator.ChangeQualityMask(this, logicChain, string.Format(Culture.Strings.CmdChangeMaskQuality, association.ID, qualityMask),
             association, qualityMask, OnUpdatedCmdAccociation);
        base.PushCommand(cmd);
    }

    public void ChangePrepFlags(Association association, byte prepFlag)
    {
        Command cmd = DatabaseCmdCreator.ChangePrepFlags(this, logicChain, string.Format(Culture.Strings.CmdChangePrepFlags, association.ID, prepFlag),
             association, prepFlag, OnUpdatedCmdAccociation);
        base.PushCommand(cmd);
    }

    /// <summary>
    /// A dropped stencil goes through PasteFragment with the same checks as a clipboard paste.
    /// </summary>
    protected override void AddStencilToPage(Drawio.Stencils.Stencil stencil, PageFragment frag)
    {
        if (PasteFragment(frag))
            base.SelectShapes(frag.selList.ToArray());
    }

    /// <summary>
    /// True when DBService finds no excluded property for this tag and template property.
    /// </summary>
    public bool CheckExcludedProperty(GenericTag tag, CustomTemplProperty templProperty)
    {
        return this.DBService.GetExcludedProperty(logicChain, tag, templProperty) == null;
    }

    public object GetExcludedProperty(GenericTag tag, CustomTemplProperty templProperty)
    {
        return DBService.GetExcludedProperty(logicChain, tag, templProperty);
    }

    public object GetExcludedTemplProperty(GenericTag tag, CustomTemplProperty templProperty)
    {
        return DBService.GetExcludedTemplProperty(logicChain, tag, templProperty);
    }

    /// <summary>
    /// Read-only either in the template itself or, in a macro template document, by that macro
    /// template.
    /// </summary>
    public bool CheckReadOnlyProperty(CustomTemplProperty templProperty)
    {
        return this.DBService.CheckReadOnlyProperty(templProperty) ||
            (!this.IsMainDoc && this.DBService.CheckReadOnlyPropertyOnMacroTemplate(templProperty));
    }

    /// <summary>
    /// Group associations are never visible. Others are always visible in the main document, and in
    /// a macro document by the template rule.
    /// </summary>
    public bool CheckVisibleAssociation(Association association)
    {
        return !this.DBService.IsGroupAssociation(association) && (this.IsMainDoc ||
            (!this.IsMainDoc && this.DBService.CheckVisibleAssociationOnMacroTemplate(association)));
    }

    /// <summary>
    /// Predefined means the value is picked from fixed choices: a bool or value-type constant, or
    /// one whose view control has an enum or bit mask.
    /// </summary>
    public bool IsPreDefConstant(TemplConstant templConstant)
    {
        if (templConstant.ConstantType is TemplBoolConst ||
            templConstant.ConstantType is TemplValueTypeConst)
            return true;

        ViewCtrlItem ctrlItem = this.DBService.GetPropertyViewCtrl(templConstant);
        if (ctrlItem != null)
        {
            if (ctrlItem.HasEnum() != null)
                return true;
            if (ctrlItem.HasBitMask() != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// True only when the constant's view control has a hex control item.
    /// </summary>
    public bool IsHexViewConstant(TemplConstant templConstant)
    {
        ViewCtrlItem ctrlItem = this.DBService.GetPropertyViewCtrl(templConstant);
        if (ctrlItem != null)
        {
            if (ctrlItem.HasHexConstCtrlItem() != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unlinks one shape without any command: from its parent's children, from its own children and
    /// group items, from its jacks and hub if it is a connector, and from jump links. removeHub
    /// lets the caller drop a removed hub from its own list.
    /// </summary>
    private void DeleteShapePersonalLinks(Shape shape, Action<Shapes.HubShape> removeHub)
    {
        shape.Parent?.Childs.Remove(shape);
        shape.Childs?.Clear();
        if (shape is Shapes.GroupShape)
            (shape as Shapes.GroupShape).items.Clear();
        if (shape is Shapes.ConnShape)
        {
            Shapes.ConnShape conn = shape as Shapes.ConnShape;
            // With several connectors on the source jack, the hub is taken from this connector. If
            // it has none, the hub comes from the jack's second connector, whose reference is then
            // cleared.
            if (conn.srcJack.Conns.Count > 1)
            {
                Shapes.HubShape hub = null;
                if (conn.Hub != null)
                {
                    hub = conn.Hub;
                }
                else
                {
                    hub = conn.srcJack.Conns[1].Hub;
                    conn.srcJack.Conns[1].Hub = null;
                }
                if (hub != null)
                {
                    conn.srcJack.RemoveHub(hub);
                    removeHub(hub);
                }
            }
            conn.srcJack.RemoveConnector(conn);
            conn.srcJack = null;
            conn.dstJack.RemoveConnector(conn);
            conn.dstJack = null;
        }
        if (shape is Shapes.JumpDstShape)
        {
            Shapes.JumpDstShape dst = shape as Shapes.JumpDstShape;
            dst.SrcJump.DestJumps.Remove(dst);
        }
        if (shape is Shapes.JumpSrcShape)
            (shape as Shapes.JumpSrcShape).DestJumps?.Clear();
        return;
    }

    /// <summary>
    /// For a group, each member is removed from local_shapes, and nested groups are handled
    /// recursively first. The group itself is then unlinked, and any hub removed on the way also
    /// leaves local_shapes.
    /// </summary>
    public void DeleteShapeLinks(Shape shape, List<ShapePage> local_shapes)
    {
        if (shape is Shapes.GroupShape)
        {
            foreach (Shape item in (shape as Shapes.GroupShape).items)
            {
                if (item is Shapes.GroupShape)
                    DeleteShapeLinks(item, local_shapes);
                local_shapes.RemoveAll(a => a.shape.Equals(item));
            }
        }
        DeleteShapePersonalLinks(shape, (hub) =>
        {
            local_shapes.RemoveAll(a => a.shape.Equals(hub));
            return;
        });
    }

    /// <summary>
    /// Same steps as the overload above, for a plain shape list.
    /// </summary>
    public void DeleteShapeLinks(Shape shape, List<Shape> local_shapes)
    {
        if (shape is Shapes.GroupShape)
        {
            foreach (Shape item in (shape as Shapes.GroupShape).items)
            {
                if (item is Shapes.GroupShape)
                    DeleteShapeLinks(item, local_shapes);
                local_shapes.Remove(item);
            }
        }
        DeleteShapePersonalLinks(shape, (hub) =>
        {
            local_shapes.Remove(hub);
            return;
        });
    }

    /// <summary>
    /// A connector that ends on a jump source gets a JmpAssociation wrapping the source jack's
    /// connection point. ConnectionPointFromData and packing read it from there.
    /// </summary>
    protected override void ConnectorCreated(Shapes.ConnShape connector)
    {
        if (connector.dstJack.Parent is Shapes.JumpSrcShape)
        {
            connector.Data = new JmpAssociation()
            {
                ConnectionPoint = (ConnectionPoint)connector.srcJack.Data
            };
        }
    }

    /// <summary>
    /// A page can be deleted only when no shape on it carries data.
    /// </summary>
    public override bool DeletePageCanExecute
    {
        get
        {
            return !this.ActivePage.Shapes.Any(a => a.Data != null) && base.DeletePageCanExecute;
        }
    }

    public List<Drawio.Stencils.Book> GetLibraryBooks()
    {
        return this.Document.Library.books;
    }

    /// <summary>
    /// Builds a new document with the same grid step, author and comment over the new service's
    /// data and main chain. Converter fills it and returns the result string.
    /// </summary>
    public string ExportDocument(DatabaseService newDBService, ILogService logConvert)
    {
        Document dst_document = new Document(this.Document.GridStep, newDBService.Data, newDBService.Data.MainChain)
        {
            Author = this.Document.Author,
            Comment = this.Document.Comment
        };

        Converter converter = new Converter(this.Document, dst_document, this.dialogService, logConvert);
        return converter.ExportDocument();
    }

    public void ImportLibrary(Document srcDocument)
    {
        Converter converter = new Converter(srcDocument, this.Document, this.dialogService, this.logService);
        // Inside the class, this.OnMacroDocumentDel is the event's delegate, so only the handlers
        // attached at this moment are subscribed to the converter.
        converter.OnMacroDocumentDel += this.OnMacroDocumentDel;

        converter.ImportLibrary();
        // A library import always marks the document as modified. A book import marks it only if
        // the import reports a change. An import is not on the command stack, so the saved step no
        // longer matches the document.
        this.lastSaveCommand = null;
        this.IsModified = true;
    }

    public List<Drawio.Stencils.Book> GetBooksImportLibrary(Document srcDocument)
    {
        Converter converter = new Converter(srcDocument, this.Document, this.dialogService, this.logService);
        return converter.GetBooksLibrary();
    }

    public void ImportBookLibrary(Document srcDocument, Drawio.Stencils.Book book)
    {
        Converter converter = new Converter(srcDocument, this.Document, this.dialogService, this.logService);
        converter.OnMacroDocumentDel += this.OnMacroDocumentDel;

        bool imported = converter.ImportBook(book);
        if (imported)
            this.lastSaveCommand = null;
        // With |= an already modified document stays modified. When nothing was imported, the
        // setter still runs and derives the flag again from the stack.
        this.IsModified |= imported;
    }

    public event EventHandler<Drawio.PageEventArgs> OnPageRenamed;
    /// <summary>
    /// Rejects names that are blank after trimming and names already used by a page, compared
    /// exactly. The untrimmed text becomes the name. The rename goes straight to CommandStack.Push.
    /// </summary>
    public void RenameActivePage(string new_tittle)
    {
        if (String.IsNullOrEmpty(new_tittle.Trim()))
        {
            this.logService.Error(this, Culture.Strings.RenamePageEmptyError);
            return;
        }
        if (this.document.Pages.Any(a => a.Name.Equals(new_tittle)))
        {
            this.logService.Error(this, String.Format(Culture.Strings.RemanePageDoubleError, new_tittle));
            return;
        }
        base.CommandStack.Push(new Drawio.Commands.RenamePageCommand(this,
            this.ActivePage, new_tittle, this.OnPageRenamed));
    }

    /// <summary>
    /// Both checks look at the document's main chain, not this editor's chain, so a macro document
    /// asks about the main document.
    /// </summary>
    public bool HasSystemTag =>
        this.DBService.HasSystemTag(this.document.Data.MainChain);

    public bool HasTaskTag => this.DBService.HasTaskTag(this.document.Data.MainChain);

    private bool debugMode = false;
    /// <summary>
    /// Switching on clears the selections kept on pages. Switching from on to off applies the
    /// queued inversions in the order they were queued and then empties the queue.
    /// </summary>
    public bool DebugMode
    {
        get => this.debugMode;
        set
        {
            if (value)
            {
                this.PageStatesClearSelected();
            }
            if (debugMode && !value && listGraphInvers.Count > 0)
            {
                foreach (var graphInv in listGraphInvers)
                    base.SetConnectorInversion(graphInv.page, graphInv.conn, graphInv.value);

                listGraphInvers.Clear();
            }
            // Stored last, so the on-to-off test above still sees the old value.
            debugMode = value;
        }
    }

    /// <summary>
    /// Any exception while building or pushing is logged and not thrown again.
    /// </summary>
    public void CreateMacroDocument(Module mainModule)
    {
        try
        {
            CreateMacroTemplCommand cmd = MacroTemplCmdCreator.CreateMacroTempl(mainModule, this.DBService, Culture.Strings.CmdCreateMacroTemplate,
                this.OnMacroDocumentAdd, this.OnMacroDocumentDel);
            base.CommandStack.Push(cmd);
        }
        catch (Exception exc)
        {
            logService.Error(this, exc.Message);
        }
    }

    public void DeleteMacroDocument(Module mainModule, TemplMacroTagType templMacroTagType)
    {
        try
        {
            DeleteMacroTemplCommand cmd = MacroTemplCmdCreator.DeleteMacroTempl(mainModule, templMacroTagType, this.DBService,
                string.Format(Culture.Strings.CmdDelMacroTemplate, templMacroTagType.Label),
                this.OnMacroDocumentAdd, this.OnMacroDocumentDel);
            base.CommandStack.Push(cmd);
        }
        catch (Exception exc)
        {
            logService.Error(this, exc.Message);
        }
    }

    /// <summary>
    /// Returns the unit type as a macro tag type when exactly one selected shape holds a macro tag.
    /// The as cast gives null for any other type.
    /// </summary>
    public TemplMacroTagType MacroTagSelected()
    {
        if (this.Selected.Count() == 1 && this.Selected.First() != null)
            if (this.Selected.First().Data is GenericTag && (this.Selected.First().Data as GenericTag).UnitType.Num == TemplTagType.MACRO_TAG)
                return (this.Selected.First().Data as GenericTag).UnitType as TemplMacroTagType;

        return null;
    }

    /// <summary>
    /// Checks the main chain first, then each macro group chain, and stops at the first use.
    /// </summary>
    public bool IsMacroTypeUsed(TemplMacroTagType macroTagType)
    {
        bool result = false;
        result = this.DBService.IsMacroTypeUsed(macroTagType, this.Document.Data.MainChain);
        if (result)
            return result;
        foreach (var macroChain in this.Document.Data.MacroGroups)
        {
            result = this.DBService.IsMacroTypeUsed(macroTagType, macroChain);
            if (result)
                break;
        }
        return result;
    }

    /// <summary>
    /// Undoing a tag delete recreates the tag, so undo is blocked when DBService now refuses that
    /// tag type. It looks at the last count executed commands from Current downward, and looks
    /// inside composites one level deep. Example: Current=4 and count=2 check 4 and 3. The checks
    /// run only when Current &gt;= count; otherwise the base alone decides.
    /// </summary>
    public bool CanUndo(int count = 1)
    {
        bool result = true;

        if (base.CommandStack.Current > -1 && base.CommandStack.Current >= count)
        {
            for (int i = base.CommandStack.Current; i > base.CommandStack.Current - count; i--)
            {
                if (base.CommandStack.Commands[i] is DatabaseCompositeCommand)
                {
                    foreach (Command cmd in (base.CommandStack.Commands[i] as DatabaseCompositeCommand).Commands)
                    {
                        if (cmd is DeleteTagCommand && !this.DBService.CanCreateTag(logicChain, (cmd as DeleteTagCommand).WorkingTag.UnitType, null))
                        {
                            result = false;
                            break;
                        }
                    }
                }
                if (base.CommandStack.Commands[i] is DeleteTagCommand)
                {
                    DeleteTagCommand cmd = base.CommandStack.Commands[i] as DeleteTagCommand;
                    if (!this.DBService.CanCreateTag(logicChain, cmd.WorkingTag.UnitType, null))
                    {
                        result = false;
                    }
                }

                if (!result) break;
            }
        }

        return result && base.UndoCanExecute;
    }

    public bool CanRedo(int count = 1)
    {
        bool result = true;

        // Redo is refused when a tag creation among the next count commands could not be created now.
        if (base.CommandStack.Size > 0)
        {
            // Checks indexes Current+1 to Current+count, cut off at Size. Example: Current=2,
            // count=3 and Size=4 check only index 3.
            for (int i = base.CommandStack.Current + 1; i <= base.CommandStack.Current + count && i < base.CommandStack.Size; i++)
            {
                if (base.CommandStack.Commands[i] is DatabaseCompositeCommand)
                {
                    foreach (Command cmd in (base.CommandStack.Commands[i] as DatabaseCompositeCommand).Commands)
                    {
                        if (cmd is CreateTagCommand && !this.DBService.CanCreateTag(logicChain, (cmd as CreateTagCommand).WorkingTag.UnitType, null))
                        {
                            result = false;
                            break;
                        }
                    }
                }
                if (base.CommandStack.Commands[i] is CreateTagCommand)
                {
                    CreateTagCommand cmd = base.CommandStack.Commands[i] as CreateTagCommand;
                    if (!this.DBService.CanCreateTag(logicChain, cmd.WorkingTag.UnitType, null))
                    {
                        result = false;
                    }
                }

                if (!result) break;
            }
        }

        return result && base.RedoCanExecute;
    }

    /// <summary>
    /// Parses the trimmed text as a ushort; a format or range error is logged and nothing changes.
    /// 0 is refused and the same order does nothing. An order above the chain's maximum is lowered
    /// to that maximum with a warning. Example: maximum 8 and input 20 give 8.
    /// </summary>
    public void ChangeTagOrder(GenericTag tag, string tagOrder)
    {
        ushort new_order = 0;
        try
        {
            new_order = Convert.ToUInt16(tagOrder.Trim());
        }
        catch (Exception exc)
        {
            logService.Error(this, exc.Message);
            return;
        }

        if (new_order == 0)
        {
            logService.Error(this, Culture.Strings.NullTagOrderError);
            return;
        }
        if (tag.Order == new_order)
        {
            return;
        }

        ushort maxOrder = this.logicChain.Tags.Max(a => a.Order);
        if (new_order > maxOrder)
        {
            new_order = maxOrder;
            this.logService.Warning(this, string.Format(Culture.Strings.MessageWarningChangeTagOrder, new_order));
        }

        Command cmd = DatabaseCmdCreator.ChangeTagOrder(this, logicChain, string.Format(Culture.Strings.CmdChangeTagOrder,
            string.Format(Culture.Strings.ElementFormat, tag.UnitType.Label, tag.ID), tag.Order, new_order),
             tag, new_order, this.OnChangeOrderCmdUnit);
        base.PushCommand(cmd);
    }

    /// <summary>
    /// Builds a choice list from every task-number constant in this chain. Each item has the value
    /// as text and a formatted description, is owned by ownerProperty, and the list is sorted by
    /// EnumItemComparer.
    /// </summary>
    public List<EnumItem> GetTasksEnum(CustomTemplProperty ownerProperty)
    {
        List<EnumItem> lstTasksEnum = this.logicChain.Constants.Where(item =>
        item.Tag.UnitType.Num == TemplTagType.TASK_TAG && item.TemplProperty.Num == TemplTagType.CONSTANT_TASK_NUM).Select(item => new EnumItem
        {
            OwnerTempl = ownerProperty,
            Value = Convert.ToString(item.Value),
            Descrition = string.Format(Culture.Strings.TaskDescriptionFormat, Convert.ToString(item.Value))
        }).ToList();

        lstTasksEnum.Sort(new EnumItemComparer());

        return lstTasksEnum;
    }

    /// <summary>
    /// A group that carries data cannot be ungrouped. selected[0] is read only when the base check
    /// passes, since &amp;&amp; stops early.
    /// </summary>
    public override bool UngroupSelected_CanExecute
    {
        get
        {
            return base.UngroupSelected_CanExecute &&
                (selected[0] as Shapes.GroupShape).Data == null;
        }
    }

    public void SetDocumentLockPassword(string lockPassword)
    {
        // Set directly, without a command, so this change cannot be undone and only sets the
        // modified flag; the saved step no longer matches the document.
        Document.LockPassword = lockPassword;
        lastSaveCommand = null;
        IsModified = true;
    }

    /// <summary>
    /// An undoable command is pushed only when the author or the comment differs.
    /// </summary>
    public void SetDocumentComment(string author, string comment)
    {
        if (this.Document.Author != author || this.Document.Comment != comment)
        {
            UpdateCommentCommand cmd = DocumentCmdCreator.UpdateComment(
                this, Culture.Strings.CmdUpdateDocumentComment, author, comment);
            base.PushCommand(cmd);
        }
    }

    /// <summary>
    /// A shape can give or take an outline when it is either plain (no data and not rotated) or a
    /// unit. It must also be a group, rectangle, ellipse, text or closed line, and be top level. A
    /// rotated unit passes, but a rotated plain shape does not.
    /// </summary>
    private bool ShapeTakeCondition(Shape shape)
    {
        if ((shape.Data == null && shape.Angle == 0) ||
            (shape.Data != null && shape.Data is GenericTag))
        {
            if (shape is Drawio.Shapes.GroupShape ||
                shape is Drawio.Shapes.RectShape ||
                shape is Drawio.Shapes.ElliShape ||
                shape is Drawio.Shapes.TextShape ||
                (shape is Drawio.Shapes.LineShape && (shape as Drawio.Shapes.LineShape).closed))
            {
                if (shape.Parent == null)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Needs exactly one selected shape meeting ShapeTakeCondition.
    /// </summary>
    public bool TakeShapeCanExecute
    {
        get
        {
            if (selected.Count() != 1)
                return false;
            return ShapeTakeCondition(selected[0]);
        }
    }

    /// <summary>
    /// Removes children from the last one backward, recursing depth first, and drops each from
    /// deepList and pastList. The loop ends only once parent.Childs becomes null.
    /// </summary>
    private void RemoveChildsFromFrag(PageFragment frag, Shape parent)
    {
        while (parent.Childs != null)
        {
            Shape child = parent.Childs[parent.Childs.Count - 1];
            if (child.Childs != null)
                RemoveChildsFromFrag(frag, child);
            parent.RemoveChild(child);
            frag.deepList.Remove(child);
            frag.pastList.Remove(child);
        }
    }

    /// <summary>
    /// Copies the first selected shape, clears its data and children in the copy, and pushes the
    /// bare outline to the clipboard for PullShape. deepList[0] is taken as the copy of that shape.
    /// </summary>
    public void TakeShape()
    {
        List<Shape> shapes = new List<Shape>() { selected[0] };
        PageFragment frag = DeepCopyFromActivePage(shapes);
        frag.deepList[0].Data = null;
        RemoveChildsFromFrag(frag, frag.deepList[0]);
        clipboard?.Push(frag);
    }

    /// <summary>
    /// True only when the clipboard holds a single shape that meets ShapeTakeCondition and exactly
    /// one selected shape holds a unit tag.
    /// </summary>
    public bool PullShapeCanExecute
    {
        get
        {
            if (clipboard.Fragment == null)
                return false;
            if (clipboard.Fragment.selList.Count() > 1)
                return false;

            Shape shapeClip = clipboard.Fragment.selList[0];
            if (this.selected.Count() == 1 && selected[0].Data != null &&
                selected[0].Data is GenericTag && ShapeTakeCondition(shapeClip))
                return true;
            return false;
        }
    }

    /// <summary>
    /// Pull runs before the checks, which repeat PullShapeCanExecute on the pulled fragment. Any
    /// failure returns without applying anything.
    /// </summary>
    public void PullShape()
    {
        PageFragment frag = clipboard.Pull(this.document.GridStep);
        if (frag == null || frag.selList.Count() > 1 || this.selected.Count() != 1 ||
            selected[0].Data == null || !(selected[0].Data is GenericTag) ||
            !ShapeTakeCondition(frag.selList[0]))
            return;
        base.PullShapeCommand(selected[0], frag, String.Format(Culture.Strings.ElementFormat,
            (selected[0].Data as GenericTag).UnitType.Label, (selected[0].Data as GenericTag).ID));
    }

    /// <summary>
    /// Renders the active page's canvas at scale 1 on a white background into a 96 dpi bitmap, and
    /// encodes it with the given encoder. The stream is returned without rewinding. The background
    /// and transform are restored, and the scroll margin is reset, afterwards.
    /// </summary>
    public System.IO.MemoryStream GetPageImage(Drawio.Drawbox drawbox,
        System.Windows.Media.Imaging.BitmapEncoder encoder)
    {
        System.IO.MemoryStream stream = new System.IO.MemoryStream();

        System.Windows.Controls.Canvas canvas = drawbox.RenderCanvas;
        System.Windows.Media.Transform backup_canvas_transform = canvas.RenderTransform;
        canvas.RenderTransform = new System.Windows.Media.ScaleTransform(1, 1);
        System.Windows.Media.Brush backup_back = canvas.Background;
        canvas.Background = System.Windows.Media.Brushes.White;

        // The bitmap grows with zoom above 1, and a zoom below 1 keeps the page size. Example: an
        // 800x600 page at scale 1.5 gives 1200x900.
        int width = drawbox.Scale > 1 ? (int)(ActivePage.Width * drawbox.Scale) : ActivePage.Width;
        int height = drawbox.Scale > 1 ? (int)(ActivePage.Height * drawbox.Scale) : ActivePage.Height;

        System.Windows.Media.Imaging.RenderTargetBitmap image = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height,
            96, 96, System.Windows.Media.PixelFormats.Pbgra32);

        // Measure and Arrange at the canvas's own size lay it out with the temporary transform
        // before Render.
        canvas.Measure(new System.Windows.Size((int)canvas.Width, (int)canvas.Height));
        canvas.Arrange(new System.Windows.Rect(new System.Windows.Size((int)canvas.Width, (int)canvas.Height)));
        image.Render(canvas);
        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(image));
        encoder.Save(stream);

        canvas.Background = backup_back;
        drawbox.ScrollViewerMargin();
        canvas.RenderTransform = backup_canvas_transform;

        return stream;
    }
}
