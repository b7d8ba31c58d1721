using System;
using System.Collections.ObjectModel;

namespace IxmeDex.Jumps
{
    /// <summary>
    /// Нода дерева переходов
    /// </summary>
    public class Node : ViewModel
    {
        public event EventHandler<Node> OnSelected;

        /// <summary>
        /// Источник, фигура или страница
        /// </summary>
        public object Source { get; private set; }

        /// <summary>
        /// Текстовое представление
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Родитель
        /// </summary>
        public Node Parent { get; private set; }

        /// <summary>
        /// Дочерние ноды
        /// </summary>
        public ObservableCollection<Node> Nodes { get; private set; }

        private bool _isSelected;

        private bool _isExpanded = true;

        /// <summary>
        /// Конструктор ноды
        /// </summary>
        /// <param name="name">текстовое представление источника</param>
        /// <param name="source">Источник, фигура или страница</param>
        public Node(string name, object source)
        {
            Name = name;
            Source = source;
        }

        /// <summary>
        /// Deep copy of name, source, flags and children. Event handlers are not copied, so the
        /// clone is for state lookup only.
        /// </summary>
        public Node Clone()
        {
            var node = new Node(Name, Source)
            {
                _isExpanded = IsExpanded,
                _isSelected = IsSelected
            };
            if (Nodes != null)
            {
                foreach (var innernode in Nodes) node.Add(innernode.Clone());
            }
            return node;
        }
        /// <summary>
        /// Добавление дочерней ноды
        /// </summary>
        /// <param name="node"></param>
        public void Add(Node node)
        {
            if (Nodes == null)
                Nodes = new ObservableCollection<Node>();

            if (!Nodes.Contains(node))
                Nodes.Add(node);
            node.Parent = this;
        }

        /// <summary>
        /// Развернуть ноду и все дочернее
        /// </summary>
        public void ExpandAll()
        {
            if (Nodes != null)
            {
                foreach (var node in Nodes) node.ExpandAll();
            }
            Expand();
        }

        /// <summary>
        /// Свернуть ноду и все дочернее
        /// </summary>
        public void CollapseAll()
        {
            if (Nodes != null)
            {
                foreach (var node in Nodes) node.CollapseAll();
            }
            Collapse();
        }


        /// <summary>
        /// Развернуть
        /// </summary>
        public void Expand()
        {
            // Expanding a node expands all its ancestors, so it becomes visible.
            if (Parent != null) Parent.Expand();
            IsExpanded = true;
        }

        /// <summary>
        /// Свернуть
        /// </summary>
        public void Collapse()
        {
            IsExpanded = false;
        }

        /// <summary>
        /// Выбрать (всем деревом)
        /// </summary>
        /// <param name="sel"></param>
        public void SetSelect(bool sel)
        {
            _isSelected = sel;
            OnPropertyChanged("IsSelected");
        }


        /// <summary>
        /// Найти источник
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Node Find(object obj)
        {
            if (obj == Source) return this;

            if (Nodes == null) return null;

            foreach (var node in Nodes)
            {
                var found = node.Find(obj);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Выбран ли
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            // The setter never stores the value. It only reports a change through OnSelected, and
            // the handler applies the highlight with SetSelect.
            set
            {
                if (_isSelected != value)
                    OnSelected?.Invoke(this, this);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
    }
}
