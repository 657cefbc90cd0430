// 替身：Silverlight 的 XAML 加载（Application.LoadComponent、框架导航用的 x:Class）与数据绑定（{Binding}、IValueConverter）。
// 只有本应用的 XAML 用到的部分；无法解析的类型、属性、事件处理程序、资源或名字都抛出异常，如在手机上。
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows
{
    /// <summary>
    /// {Binding Path, Converter=…}：读目标元素继承的 DataContext 的属性，并跟随其改变
    /// </summary>
    internal class BindingExpression
    {
        private readonly FrameworkElement m_Target;
        private readonly PropertyInfo m_Property;
        private object m_Source;
        internal string m_Path;
        internal IValueConverter m_Converter;

        internal BindingExpression(FrameworkElement target, PropertyInfo property)
        {
            m_Target = target;
            m_Property = property;
        }

        /// <summary>
        /// 数据源变了（或 force）就把属性值写到目标上
        /// </summary>
        internal void Refresh(bool force)
        {
            object source = m_Target.DataContext;
            if (source == m_Source && !force)
            {
                return;
            }
            Watch(m_Source, false);
            m_Source = source;
            Watch(source, true);
            if (source == null)
            {
                return;
            }
            // The path is looked up as a single property name, so a dotted path such as A.B is not
            // followed, and a missing property throws. Silverlight follows property paths and
            // reports a failed binding only in debug output, without throwing.
            PropertyInfo property = source.GetType().GetProperty(m_Path) ?? throw XamlLoader.Unresolved("绑定路径", m_Path);
            object value = property.GetValue(source);
            if (m_Converter != null)
            {
                // The converter parameter here is always null because ConverterParameter is never
                // accepted. In Silverlight, the ConverterParameter value from the binding is
                // passed on.
                value = m_Converter.Convert(value, m_Property.PropertyType, null, CultureInfo.CurrentCulture);
            }
            if (m_Property.PropertyType == typeof(string) && value != null)
            {
                value = value.ToString();
            }
            m_Property.SetValue(m_Target, value);
        }

        private void Watch(object source, bool watch)
        {
            if (source is INotifyPropertyChanged notifier)
            {
                if (watch) notifier.PropertyChanged += OnPropertyChanged; else notifier.PropertyChanged -= OnPropertyChanged;
            }
            if (source is DependencyObject dependencyObject)
            {
                if (watch) dependencyObject.ValueChanged += OnValueChanged; else dependencyObject.ValueChanged -= OnValueChanged;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnValueChanged(e.PropertyName);
        }

        private void OnValueChanged(string propertyName)
        {
            if (propertyName == m_Path)
            {
                Refresh(true);
            }
        }
    }

    /// <summary>
    /// 把 XAML 建成元素树放进 component：元素按 xmlns 建成类型的实例，特性设属性、附加属性或连事件，
    /// 属性元素和内容放进类型存放它们的地方，x:Name 可由 FindName 找到
    /// </summary>
    internal class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// 手机主题的资源
        /// </summary>
        private static readonly ResourceDictionary s_Theme = new ResourceDictionary
        {
            { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
            { "PhoneFontSizeNormal", 20.0 },
            { "PhoneForegroundBrush", new SolidColorBrush { Color = Color.White } }
        };

        private readonly object m_Component;
        private readonly Dictionary<string, object> m_Names = new Dictionary<string, object>();
        private readonly List<object> m_Open = new List<object>();

        private XamlLoader(object component)
        {
            m_Component = component;
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            XamlLoader loader = new XamlLoader(component);
            if (component is FrameworkElement element)
            {
                element.m_NameScope = loader.m_Names;
            }
            loader.Fill(component, Read(resourceLocator));
        }

        /// <summary>
        /// uri 所指 XAML 的 x:Class
        /// </summary>
        internal static Type ClassOf(Uri uri)
        {
            string name = Read(uri).Attribute(XName.Get("Class", Xaml)).Value;
            return Application.Current.GetType().Assembly.GetType(name, true);
        }

        internal static Exception Unresolved(string kind, string name)
        {
            return new InvalidOperationException("XAML 中无法解析的" + kind + "：" + name);
        }

        /// <summary>
        /// 读 XAML 资源："/程序集;component/路径"，或应用程序集里的 "/路径"
        /// </summary>
        private static XElement Read(Uri uri)
        {
            string path = uri.OriginalString.TrimStart('/');
            Assembly assembly = Application.Current?.GetType().Assembly;
            int component = path.IndexOf(";component/");
            if (component >= 0)
            {
                assembly = Assembly.Load(path.Substring(0, component));
                path = path.Substring(component + ";component/".Length);
            }
            using (Stream stream = assembly.GetManifestResourceStream(path) ?? throw Unresolved("资源", uri.OriginalString))
            {
                return XDocument.Load(stream).Root;
            }
        }

        private void Fill(object target, XElement element)
        {
            m_Open.Add(target);
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                int dot = name.IndexOf('.');
                if (attribute.Name.NamespaceName == Xaml)
                {
                    if (name == "Name")
                    {
                        m_Names.Add(attribute.Value, target);
                        ((FrameworkElement)target).Name = attribute.Value;
                    }
                }
                else if (dot > 0)
                {
                    // 附加属性，如 shell:SystemTray.IsVisible
                    Type owner = ResolveType(attribute.Name.Namespace + name.Substring(0, dot));
                    MethodInfo setter = owner.GetMethod("Set" + name.Substring(dot + 1)) ?? throw Unresolved("附加属性", name);
                    setter.Invoke(null, new[] { target, FromText(attribute.Value, setter.GetParameters()[1].ParameterType) });
                }
                else
                {
                    SetMember(target, name, attribute.Value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    foreach (XElement item in child.Elements())
                    {
                        Add(target, name.Substring(dot + 1), item);
                    }
                }
                else
                {
                    // The content property is the first of these four names that the type has.
                    // Silverlight instead uses the property the type declares with
                    // ContentPropertyAttribute.
                    string content = new[] { "Children", "Items", "Buttons", "Content" }
                        .FirstOrDefault(p => target.GetType().GetProperty(p) != null) ?? throw Unresolved("内容", name);
                    Add(target, content, child);
                }
            }
            m_Open.RemoveAt(m_Open.Count - 1);
        }

        private void SetMember(object target, string name, string text)
        {
            EventInfo e = target.GetType().GetEvent(name);
            if (e != null)
            {
                MethodInfo handler = m_Component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw Unresolved("事件处理程序", text);
                e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, m_Component, handler));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name) ?? throw Unresolved("属性", name);
            if (text.StartsWith("{Binding"))
            {
                BindingExpression binding = new BindingExpression((FrameworkElement)target, property);
                foreach (string part in SplitArguments(text.Substring(8, text.Length - 9)))
                {
                    string[] pair = part.Split('=', 2);
                    if (pair.Length == 1 || pair[0] == "Path")
                    {
                        binding.m_Path = pair[pair.Length - 1];
                    }
                    else if (pair[0] == "Converter")
                    {
                        binding.m_Converter = (IValueConverter)StaticResource(pair[1]);
                    }
                    else
                    {
                        // Only Path (or a bare path) and Converter are accepted. Mode,
                        // ConverterParameter and every other Binding setting throw, although
                        // Silverlight accepts them. As a result, every binding in this stub is
                        // one-way from the source to the target.
                        throw Unresolved("绑定参数", pair[0]);
                    }
                }
                ((FrameworkElement)target).m_Bindings.Add(binding);
                binding.Refresh(false);
            }
            else
            {
                property.SetValue(target, text.StartsWith("{") ? StaticResource(text) : FromText(text, property.PropertyType));
            }
        }

        /// <summary>
        /// 建子元素，放进 target 的属性：字典按 x:Key 加入，列表加入，否则设为属性值
        /// </summary>
        private void Add(object target, string propertyName, XElement element)
        {
            object item = Activator.CreateInstance(ResolveType(element.Name));
            Fill(item, element);
            PropertyInfo property = target.GetType().GetProperty(propertyName) ?? throw Unresolved("属性", propertyName);
            object current = property.GetValue(target);
            if (current is IDictionary dictionary)
            {
                dictionary.Add(element.Attribute(XName.Get("Key", Xaml))?.Value ?? throw Unresolved("资源键", element.Name.LocalName), item);
            }
            else if (current is IList list)
            {
                list.Add(item);
            }
            else
            {
                property.SetValue(target, item);
            }
        }

        /// <summary>
        /// {StaticResource key}：依次查正在建的元素、应用程序的资源，最后是手机主题
        /// </summary>
        private object StaticResource(string text)
        {
            const string prefix = "{StaticResource ";
            if (!text.StartsWith(prefix))
            {
                throw Unresolved("标记扩展", text);
            }
            string key = text.Substring(prefix.Length, text.Length - prefix.Length - 1).Trim();
            IEnumerable<ResourceDictionary> scopes = m_Open.OfType<FrameworkElement>().Reverse().Select(e => e.Resources)
                .Append(Application.Current?.Resources ?? new ResourceDictionary()).Append(s_Theme);
            foreach (ResourceDictionary resources in scopes)
            {
                object value;
                if (resources.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            throw Unresolved("资源", key);
        }

        /// <summary>
        /// 按顶层的逗号分开标记扩展的参数
        /// </summary>
        private static IEnumerable<string> SplitArguments(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    yield return text.Substring(start, i - start).Trim();
                    start = i + 1;
                }
                else if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}')
                {
                    depth--;
                }
            }
        }

        private object FromText(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type)) return ResolveType(XName.Get(text, Presentation));
            if (type == typeof(Brush)) return new SolidColorBrush { Color = ColorTranslator.FromHtml(text) };
            if (type == typeof(FontFamily)) return new FontFamily(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 表示层命名空间对应替身的 System.Windows 类型；clr-namespace 对应该命名空间，
        /// 在应用程序集及其引用的程序集里找（忽略 assembly= 部分）
        /// </summary>
        private Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            IEnumerable<Type> types;
            if (ns == Presentation)
            {
                types = typeof(XamlLoader).Assembly.GetExportedTypes().Where(t => t.Namespace.StartsWith("System.Windows"));
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                Assembly own = m_Component.GetType().Assembly;
                string clr = ns.Substring("clr-namespace:".Length).Split(';')[0];
                types = own.GetReferencedAssemblies().Select(Assembly.Load).Prepend(own)
                    .SelectMany(a => a.GetExportedTypes()).Where(t => t.Namespace == clr);
            }
            else
            {
                types = Enumerable.Empty<Type>();
            }
            return types.FirstOrDefault(t => t.Name == name.LocalName) ?? throw Unresolved("类型", name.ToString());
        }
    }
}
