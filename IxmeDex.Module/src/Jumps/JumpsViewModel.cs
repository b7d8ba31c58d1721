/*
 * Builds a tree of jump markup with one root node per page. Under each page are that page's jump
 * source shapes, and under each source are the destination shapes that FillDstJumps collects for
 * it from every page. Editor events about shapes, pages and paste rebuild the tree, and expanded
 * and selected state is carried over from a cloned snapshot matched by name. Picking a node
 * selects its shape or activates its page, in the debugger if one is attached and in the editor
 * otherwise. Selection changes in the editor or debugger then highlight the matching node through
 * Select. When SwitchOn is off, picking a node only moves the highlight.
 */
using IxmeDex.Culture;
using IxmeDex.Models;
using Drawio;
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxmeDex.Jumps
{
    public class JumpsViewModel : ViewModel
    {
        /// <summary>
        /// The node currently highlighted in the tree. It is changed only through SetSelect, so
        /// assigning it raises no selection event.
        /// </summary>
        public Node SelectedNode { get { return _selectedNode; } }
        private Node _selectedNode;

        private readonly Editor _editor;
        public ObservableCollection<Node> ItemNodes = new ObservableCollection<Node>();

        private IxmeDex.Debug.Debuger _debuger;
        public IxmeDex.Debug.Debuger Debuger
        {
            get
            {
                return _debuger;
            }
            set
            {
                // Unsubscribing from the previous debugger keeps it from driving the tree's
                // selection after it has been replaced.
                if (_debuger != null)
                {
                    _debuger.OnSelectedShapeChanged -= _debuger_OnSelectedShapeChanged;
                }
                _debuger = value;
                if (_debuger != null)
                {
                    _debuger.OnSelectedShapeChanged += _debuger_OnSelectedShapeChanged;
                }
            }
        }

        private void _debuger_OnSelectedShapeChanged(object sender, Shape e)
        {
            Select();
        }

        private bool _switchOn = true;

        public bool SwitchOn
        {
            get
            {
                return _switchOn;
            }
            set
            {
                _switchOn = !_switchOn;
                OnPropertyChanged("SwitchOn");
            }
        }

        /// <summary>
        /// Экземпляр модели представления разметки переходов, 
        /// смена страниц, фигур и сигналов перестраивает дерево
        /// </summary>
        /// <param name="editor">редактор</param>
        public JumpsViewModel(Editor editor)
        {
            _editor = editor ?? throw new ArgumentNullException(nameof(editor));

            // Adding and pasting also run Select so the new shape's node is highlighted. Deleting
            // shapes and changing pages only rebuild the tree.
            editor.OnShapeAdded += (_, __) =>
            {
                RebuildTree();
                Select();
            };
            editor.OnShapesDeleted += (_, __) =>
            {
                RebuildTree();
            };
            editor.OnPageAdded += (_, __) =>
            {
                RebuildTree();
            };
            editor.OnPageDeleted += (_, __) =>
            {
                RebuildTree();
            };
            editor.OnSelected += Editor_OnSelected;
            editor.OnPageRenamed += (_, __) =>
            {
                RebuildTree();
            };
            editor.OnPagePropertiesChanged += (_, __) =>
            {
                RebuildTree();
            };
            editor.OnPasted += (_, __) =>
            {
                RebuildTree();
                Select();
            };

            RebuildTree();
        }

        /// <summary>
        /// The old tree is cloned before ItemNodes is cleared, because the clone is the only record
        /// of the user's expanded and selected state. Matches are made by name at each level: pages
        /// by name, sources by caption inside the old page, and destinations by name inside the old
        /// source. With duplicate names, FirstOrDefault hands every duplicate the state of the
        /// first one.
        /// </summary>
        private void RebuildTree()
        {
            //сохраняем состояние дерева
            ObservableCollection<Node> oldTree = new ObservableCollection<Node>();
            foreach (var p in ItemNodes) 
                oldTree.Add(p.Clone());

            ItemNodes.Clear();

            foreach (var page in _editor.drawing.Pages)
            {
                //корень страница
                var pageNode = new Node(page.Name, page);
                // A renamed or new page finds no match and keeps the default expanded state that
                // Node starts with.
                var oldPage = oldTree.FirstOrDefault(a => a.Name.Equals(pageNode.Name));
                pageNode.OnSelected += Node_OnSelected;



                //выбираем все передатчики
                var jumpSrcs = page.Shapes.Where(s => s is JumpSrcShape);
                if (jumpSrcs.Count() > 0)
                {
                    //заполняем передатчики
                    foreach (var jso in jumpSrcs)
                    {
                        JumpSrcShape js = jso as JumpSrcShape;
                        var srcNode = new Node(js.Caption, js);
                        Node oldSrc = null;
                        if (oldPage != null && oldPage.Nodes != null)
                            oldSrc = oldPage.Nodes.FirstOrDefault(a => a.Name.Equals(srcNode.Name));
                        srcNode.OnSelected += Node_OnSelected;
                        pageNode.Add(srcNode);

                        if (oldSrc != null)
                        {
                            // Selection is restored only for source nodes. Page and destination
                            // nodes get back just their expanded state.
                            srcNode.IsExpanded = oldSrc.IsExpanded;
                            // SetSelect bypasses the IsSelected setter, so restoring the
                            // highlight does not call Node_OnSelected.
                            srcNode.SetSelect(oldSrc.IsSelected);
                            if (oldSrc.IsSelected)
                                _selectedNode = srcNode;
                        }

                        List<JumpDstShape> jumpDsts = new List<JumpDstShape>();
                        //заполняем для него приемщики 
                        _editor.drawing.Pages.ForEach(p => p.FillDstJumps(js, jumpDsts));

                        //заполняем список приемщиков
                        foreach (var jdo in jumpDsts)
                        {
                            // A destination is labelled by its first sign, or by the not-connected
                            // text when it has no signs.
                            var dstNode = new Node(jdo.Signs.Count == 0 ? Strings.JumpNotConnected : jdo.Signs[0], jdo);
                            Node oldDst = null;
                            if (oldSrc != null && oldSrc.Nodes != null)
                                oldDst = oldSrc.Nodes.FirstOrDefault(a => a.Name.Equals(dstNode.Name));
                            dstNode.OnSelected += Node_OnSelected;
                            srcNode.Add(dstNode);

                            if (oldDst != null)
                                dstNode.IsExpanded = oldDst.IsExpanded;
                        }
                    }
                }

                ItemNodes.Add(pageNode);

                if (oldPage != null)
                    pageNode.IsExpanded = oldPage.IsExpanded;
            }
        }

        /// <summary>
        /// Raised by a node's IsSelected setter when the view tries to change selection. The node
        /// does not store the value itself, so with SwitchOn the highlight moves later through
        /// Select once the editor or debugger reports the change.
        /// </summary>
        private void Node_OnSelected(object sender, Node e)
        {
            if (SwitchOn)
            {
                if (e.Source is JumpSrcShape || e.Source is JumpDstShape)
                {
                    if (_debuger != null)
                    {
                        _debuger.SelectedShape = e.Source as Shape;
                    }
                    else
                    {
                        _editor.SelectShape(e.Source as Shape);
                    }
                }
                else if (e.Source is Page)
                {
                    if (_debuger != null)
                    {
                        // After the debugger's page is set, the old highlight is cleared and
                        // SelectActivePage highlights the root whose page is the editor's
                        // ActivePage.
                        _debuger.ActivePage = e.Source as Page;
                        if (_selectedNode != null)
                        {
                            _selectedNode.SetSelect(false);
                        }
                        SelectActivePage();
                    }
                    else
                    {
                        _editor.ActivePage = e.Source as Page;
                        _editor.Unselect();
                    }
                }
            }
            else
            {
                // With SwitchOn off, nothing is sent to the editor or debugger, and only the
                // highlight moves to the picked node.
                if (_selectedNode != null)
                {
                    _selectedNode.SetSelect(false);
                }
                _selectedNode = e;
                _selectedNode.SetSelect(true);
            }
        }

        private void Editor_OnSelected(object sender, EventArgs e)
        {
            Select();
        }
        /// <summary>
        /// The shape comes from the debugger if one is attached, or else from the first shape in
        /// the editor's selection. Each page root is searched depth-first and the first match wins.
        /// If nothing is selected, or the shape is not in the tree (for example, a shape that is
        /// not a jump), the active page's root is highlighted instead.
        /// </summary>
        private void Select()
        {
            if (!SwitchOn)
                return;

            if (_selectedNode != null) 
                _selectedNode.SetSelect(false);

            Shape selected = null;

            if (_debuger != null)
            {
                selected = _debuger.SelectedShape;
            }
            else
            {
                selected = _editor.Selected.FirstOrDefault();
            }

            if (selected == null)
            {
                SelectActivePage();
            }
            else
            {
                foreach (var node in ItemNodes)
                {
                    var found = node.Find(selected);
                    if (found != null)
                    {
                        _selectedNode = found;
                        _selectedNode.SetSelect(true);
                        return;
                    }
                }
                SelectActivePage();
            }
        }

        private void SelectActivePage()
        {
            // Pages are matched by reference. If no root matches, _selectedNode becomes null and
            // nothing is highlighted.
            _selectedNode = ItemNodes.Where(n => n.Source == _editor.ActivePage).FirstOrDefault();
            if (_selectedNode != null) _selectedNode.SetSelect(true);
        }

        /// <summary>
        /// Команда свернуть все ноды
        /// </summary>
        Drawio.RelayCommand collapseAllCommand;
        public Drawio.RelayCommand CollapseAllCommand
        {
            get
            {
                // The command is created on the first read and cached after that.
                return collapseAllCommand ??
                        (collapseAllCommand = new Drawio.RelayCommand(p =>
                        {
                            // Each root collapses its children before itself, so the whole tree
                            // ends up collapsed.
                            foreach (var item in ItemNodes) 
                                item.CollapseAll();
                        }));
            }
        }

        /// <summary>
        /// Команда развернуть все ноды
        /// </summary>
        Drawio.RelayCommand expandAllCommand;
        public Drawio.RelayCommand ExpandAllCommand
        {
            get
            {
                return expandAllCommand ??
                        (expandAllCommand = new Drawio.RelayCommand(p =>
                        {
                            foreach (var item in ItemNodes) 
                                item.ExpandAll();
                        }));
            }
        }
    }
}
