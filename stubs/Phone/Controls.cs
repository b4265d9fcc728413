// Stand-in for Silverlight's controls, documents and shapes (System.Windows.Controls, .Documents,
// .Shapes): element trees with text, content, items, selection and clicks. It draws nothing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class ElementCollection : Collection<FrameworkElement>
    {
        readonly FrameworkElement owner;

        internal ElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, FrameworkElement item)
        {
            // Silverlight throws InvalidOperationException when the element already has a parent;
            // this stub moves it without a check.
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new ElementCollection(this);
        }

        public ElementCollection Children { get; private set; }

        public override IEnumerable<FrameworkElement> LogicalChildren()
        {
            return Children;
        }
    }

    public class StackPanel : Panel
    {
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class RowDefinition
    {
    }

    public class ColumnDefinition
    {
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>
        /// Defaults to null here, while Silverlight's TextBlock.Text and TextBox.Text default to an
        /// empty string.
        /// </summary>
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        string text;

        /// <summary>Typing sets the text, which two-way bindings write back.</summary>
        public string Text
        {
            get { return text; }
            set { text = value; Changed("Text"); }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class RichTextBox : FrameworkElement
    {
        public BlockCollection Blocks { get; } = new BlockCollection();
    }

    public class ContentControl : FrameworkElement
    {
        object content;

        public object Content
        {
            get { return content; }
            set
            {
                if (content is FrameworkElement)
                    ((FrameworkElement)content).Parent = null;
                content = value;
                if (value is FrameworkElement)
                    ((FrameworkElement)value).Parent = this;
            }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren()
        {
            return Content is FrameworkElement ? new[] { (FrameworkElement)Content } : Enumerable.Empty<FrameworkElement>();
        }
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        public override void Touch()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
            base.Touch();
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class DataTemplate
    {
        internal Func<FrameworkElement> Load;

        public FrameworkElement LoadContent()
        {
            // Silverlight builds the content from the template's XAML; this stub only calls Load
            // and throws NullReferenceException when Load is unset.
            return Load();
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ItemsControl : FrameworkElement
    {
        IEnumerable itemsSource;
        internal readonly List<object> Items = new List<object>();
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();

        public DataTemplate ItemTemplate { get; set; }
        public string DisplayMemberPath { get; set; }

        /// <summary>Each item gets a container with the item as its data context.</summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            // Silverlight also follows INotifyCollectionChanged on the source; this stub rebuilds
            // the rows only when the property is set.
            set
            {
                itemsSource = value;
                Containers.ForEach(c => c.Parent = null);
                Containers.Clear();
                Items.Clear();
                Generating();
                foreach (var item in value ?? new object[0])
                {
                    var container = (FrameworkElement)GetContainerForItemOverride();
                    Items.Add(item);
                    Containers.Add(container);
                    container.Parent = this;
                    PrepareContainerForItemOverride(container, item);
                }
            }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren()
        {
            return Containers;
        }

        internal virtual void Generating()
        {
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        /// <summary>Fills the container from the item template, else from DisplayMemberPath.</summary>
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = (ContentControl)element;
            container.DataContext = item;
            if (ItemTemplate != null)
            {
                container.Content = ItemTemplate.LoadContent();
            }
            else
            {
                var text = new TextBlock();
                text.SetBinding("Text", new Binding { Path = new PropertyPath(DisplayMemberPath) });
                container.Content = text;
            }
        }
    }

    public class ListBox : ItemsControl
    {
        int selectedIndex = -1;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedItem
        {
            get { return selectedIndex < 0 ? null : Items[selectedIndex]; }
        }

        /// <summary>The one selection, kept in step with each row's IsSelected.</summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex)
                    return;
                int old = selectedIndex;
                selectedIndex = value;
                if (old >= 0)
                    ((ListBoxItem)Containers[old]).IsSelected = false;
                if (value >= 0)
                    ((ListBoxItem)Containers[value]).IsSelected = true;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        internal override void Generating()
        {
            selectedIndex = -1;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = new DependencyProperty("IsSelected");

        bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                Changed("IsSelected");
                var box = Parent as ListBox;
                if (box == null)
                    return;
                int index = box.Containers.IndexOf(this);
                if (value)
                    box.SelectedIndex = index;
                else if (box.SelectedIndex == index)
                    box.SelectedIndex = -1;
            }
        }
    }
}

namespace System.Windows.Documents
{
    public class TextElement : DependencyObject
    {
    }

    public class Block : TextElement
    {
    }

    public class Inline : TextElement
    {
    }

    public class Run : Inline
    {
        public string Text { get; set; }
    }

    public class LineBreak : Inline
    {
    }

    public class InlineCollection : Collection<Inline>
    {
        public void Add(string text)
        {
            Add(new Run { Text = text });
        }
    }

    public class BlockCollection : Collection<Block>
    {
    }

    public class Paragraph : Block
    {
        public InlineCollection Inlines { get; } = new InlineCollection();
    }

    public class Hyperlink : Inline
    {
        public InlineCollection Inlines { get; } = new InlineCollection();
        public Brush MouseOverForeground { get; set; }

        public event EventHandler<RoutedEventArgs> Click;

        /// <summary>The phone's input: a touch on the link raises Click.</summary>
        public void Touch()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}
