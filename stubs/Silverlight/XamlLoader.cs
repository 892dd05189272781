// Stand-in for the Silverlight runtime: the XAML loader behind Application.LoadComponent (creates elements, sets attributes, fills content, hooks events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
	/// <summary>Loads XAML onto an existing root object, as Silverlight's parser does.</summary>
	internal sealed class XamlLoader
	{
		private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
		private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
		private static Dictionary<string, Type> _presentationTypes;

		private readonly object _root;
		private readonly Dictionary<string, object> _scope;

		private XamlLoader(object root)
		{
			this._root = root;
			DependencyObject rootObject = root as DependencyObject;
			if (rootObject != null)
			{
				if (rootObject.NameScope == null)
				{
					rootObject.NameScope = new Dictionary<string, object>();
				}
				this._scope = rootObject.NameScope;
			}
			else
			{
				this._scope = new Dictionary<string, object>();
			}
		}

		/// <summary>Finds the embedded XAML named by "/Assembly;component/Path.xaml" and loads it onto the component.</summary>
		public static void LoadComponent(object component, Uri locator)
		{
			string text = locator.OriginalString.TrimStart('/');
			int split = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
			if (split < 0)
			{
				throw new ArgumentException("Not a component address: " + locator, nameof(locator));
			}
			string assemblyName = text.Substring(0, split);
			string path = text.Substring(split + ";component/".Length);
			Assembly assembly = component.GetType().Assembly;
			if (!string.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
			{
				assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
					?? Assembly.Load(assemblyName);
			}
			string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
			if (resource == null)
			{
				throw new IOException("No XAML resource " + path + " in " + assemblyName + ".");
			}
			using (Stream stream = assembly.GetManifestResourceStream(resource))
			{
				XDocument document = XDocument.Load(stream, LoadOptions.SetLineInfo);
				new XamlLoader(component).Fill(component, document.Root);
			}
		}

		/// <summary>A stand-in type by its simple name, from the presentation namespaces.</summary>
		public static Type FindPresentationType(string name)
		{
			if (_presentationTypes == null)
			{
				Dictionary<string, Type> types = new Dictionary<string, Type>();
				foreach (Type type in typeof(XamlLoader).Assembly.GetExportedTypes())
				{
					if (type.Namespace != null && type.Namespace.StartsWith("System.Windows", StringComparison.Ordinal) && !type.Namespace.StartsWith("System.Windows.Browser", StringComparison.Ordinal))
					{
						types[type.Name] = type;
					}
				}
				_presentationTypes = types;
			}
			Type found;
			return _presentationTypes.TryGetValue(name, out found) ? found : null;
		}

		/// <summary>The most derived public instance property of that name.</summary>
		public static PropertyInfo FindProperty(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				PropertyInfo property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null)
				{
					return property;
				}
			}
			return null;
		}

		private static Exception Error(XObject node, string message)
		{
			IXmlLineInfo info = node as IXmlLineInfo;
			string where = info != null && info.HasLineInfo() ? " (line " + info.LineNumber + ", position " + info.LinePosition + ")" : "";
			// Parse errors surface here as InvalidOperationException with the line and position in
			// the message; Silverlight's parser reports them as XamlParseException instead.
			return new InvalidOperationException("XAML: " + message + where);
		}

		private Type ResolveType(XElement element, string localName)
		{
			string ns = element.Name.NamespaceName;
			Type type = null;
			if (ns == Presentation)
			{
				type = FindPresentationType(localName);
			}
			else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
			{
				string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
				string fullName = parts[0].Trim() + "." + localName;
				string assemblyPart = parts.Skip(1).FirstOrDefault(p => p.Trim().StartsWith("assembly=", StringComparison.Ordinal));
				if (assemblyPart != null)
				{
					string name = assemblyPart.Trim().Substring("assembly=".Length);
					Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
					type = assembly.GetType(fullName);
				}
				else
				{
					type = this._root.GetType().Assembly.GetType(fullName)
						?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
				}
			}
			if (type == null)
			{
				throw Error(element, "unknown element type " + element.Name);
			}
			return type;
		}

		private object Create(XElement element)
		{
			Type type = this.ResolveType(element, element.Name.LocalName);
			object created;
			try
			{
				created = Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			if (created is DependencyObject dependencyObject && this._root is DependencyObject rootObject)
			{
				dependencyObject.ScopeOwner = rootObject;
			}
			this.Fill(created, element);
			return created;
		}

		private void Fill(object target, XElement element)
		{
			foreach (XAttribute attribute in element.Attributes())
			{
				if (attribute.IsNamespaceDeclaration)
				{
					continue;
				}
				string ns = attribute.Name.NamespaceName;
				if (ns == XamlNs)
				{
					if (attribute.Name.LocalName == "Name")
					{
						this.Register(attribute.Value, target, attribute);
					}
					continue;
				}
				// Attributes in any namespace other than the presentation one are skipped
				// silently, whereas Silverlight rejects attributes from namespaces not marked
				// ignorable.
				if (ns.Length > 0 && ns != Presentation)
				{
					continue;
				}
				this.SetMember(target, attribute.Name.LocalName, attribute.Value, attribute);
			}
			foreach (XNode node in element.Nodes())
			{
				if (node is XText text)
				{
					if (text.Value.Trim().Length > 0)
					{
						this.SetText(target, text.Value.Trim(), node);
					}
				}
				else if (node is XElement child)
				{
					if (child.Name.LocalName.Contains('.'))
					{
						this.FillPropertyElement(target, child);
					}
					else
					{
						this.AddContent(target, this.Create(child), child);
					}
				}
			}
		}

		private void Register(string name, object target, XObject where)
		{
			if (this._scope.ContainsKey(name))
			{
				throw Error(where, "the name " + name + " is used twice");
			}
			this._scope[name] = target;
			if (target is FrameworkElement element)
			{
				element.Name = name;
			}
		}

		private void SetMember(object target, string name, string value, XObject where)
		{
			if (name.Contains('.'))
			{
				int dot = name.IndexOf('.');
				this.SetAttached(target, name.Substring(0, dot), name.Substring(dot + 1), value, where);
				return;
			}
			if (name == "Name")
			{
				this.Register(value, target, where);
				return;
			}
			EventInfo evt = target.GetType().GetEvent(name);
			if (evt != null)
			{
				this.Hook(target, evt, value, where);
				return;
			}
			PropertyInfo property = FindProperty(target.GetType(), name);
			if (property == null || !property.CanWrite)
			{
				throw Error(where, "no settable property " + name + " on " + target.GetType().Name);
			}
			this.Assign(target, property, this.Convert(value, property.PropertyType, where), where);
		}

		private void Assign(object target, PropertyInfo property, object value, XObject where)
		{
			try
			{
				property.SetValue(target, value);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		private void SetAttached(object target, string ownerName, string propertyName, object value, XObject where)
		{
			Type owner = FindPresentationType(ownerName);
			MethodInfo setter = owner?.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Set" + propertyName && m.GetParameters().Length == 2);
			if (setter != null && setter.GetParameters()[0].ParameterType.IsInstanceOfType(target))
			{
				Type valueType = setter.GetParameters()[1].ParameterType;
				object converted = value is string text ? this.Convert(text, valueType, where) : value;
				setter.Invoke(null, new object[] { target, converted });
				return;
			}
			PropertyInfo property = FindProperty(target.GetType(), propertyName);
			if (property != null && property.CanWrite)
			{
				this.Assign(target, property, value is string s ? this.Convert(s, property.PropertyType, where) : value, where);
				return;
			}
			throw Error(where, "unknown property " + ownerName + "." + propertyName);
		}

		private void Hook(object target, EventInfo evt, string methodName, XObject where)
		{
			MethodInfo method = null;
			for (Type t = this._root.GetType(); t != null && method == null; t = t.BaseType)
			{
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName);
			}
			if (method == null)
			{
				throw Error(where, "no method " + methodName + " on " + this._root.GetType().Name + " for event " + evt.Name);
			}
			evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, this._root, method));
		}

		private void SetText(object target, string text, XObject where)
		{
			if (target is TextBlock textBlock)
			{
				textBlock.Text = text;
			}
			else if (target is ContentControl contentControl)
			{
				contentControl.Content = text;
			}
			else
			{
				throw Error(where, "text is not allowed inside " + target.GetType().Name);
			}
		}

		private void FillPropertyElement(object target, XElement element)
		{
			string localName = element.Name.LocalName;
			int dot = localName.IndexOf('.');
			string ownerName = localName.Substring(0, dot);
			string propertyName = localName.Substring(dot + 1);
			Type owner = this.ResolveType(element, ownerName);
			List<XElement> children = element.Elements().ToList();
			string text = element.Nodes().OfType<XText>().Aggregate("", (all, t) => all + t.Value).Trim();
			PropertyInfo property = owner.IsInstanceOfType(target) ? FindProperty(target.GetType(), propertyName) : null;
			if (property == null)
			{
				object attachedValue = children.Count > 0 ? this.Create(children[0]) : text;
				this.SetAttached(target, ownerName, propertyName, attachedValue, element);
				return;
			}
			if (children.Count == 0)
			{
				this.Assign(target, property, this.Convert(text, property.PropertyType, element), element);
				return;
			}
			object existing = property.CanRead ? property.GetValue(target) : null;
			bool isCollection = existing is ResourceDictionary || (existing is IList && !(existing is Array));
			if (!isCollection)
			{
				this.Assign(target, property, this.Create(children[0]), element);
				return;
			}
			foreach (XElement child in children)
			{
				object item = this.Create(child);
				this.AddToCollection(existing, item, child);
			}
		}

		private void AddToCollection(object collection, object item, XElement element)
		{
			if (collection is ResourceDictionary dictionary)
			{
				string key = (string)element.Attribute(XName.Get("Key", XamlNs)) ?? (string)element.Attribute(XName.Get("Name", XamlNs)) ?? (string)element.Attribute("Name");
				if (key == null)
				{
					throw Error(element, "a resource needs x:Key or x:Name");
				}
				dictionary.Add(key, item);
			}
			else
			{
				((IList)collection).Add(item);
			}
		}

		private void AddContent(object parent, object child, XElement element)
		{
			// Content goes only into this fixed set of containers; Silverlight instead places it
			// through the ContentProperty attribute of any type, so other content holders, such as
			// item lists, throw here.
			switch (parent)
			{
				case ResourceDictionary dictionary:
					this.AddToCollection(dictionary, child, element);
					break;
				case Panel panel:
					panel.Children.Add(this.Element(child, element));
					break;
				case Border border:
					border.Child = this.Element(child, element);
					break;
				case UserControl userControl:
					userControl.Content = this.Element(child, element);
					break;
				case ContentControl contentControl:
					contentControl.Content = child;
					break;
				case Storyboard storyboard:
					storyboard.Children.Add((Timeline)child);
					break;
				default:
					throw Error(element, parent.GetType().Name + " cannot hold " + child.GetType().Name);
			}
		}

		private UIElement Element(object child, XElement element)
		{
			UIElement result = child as UIElement;
			if (result == null)
			{
				throw Error(element, child.GetType().Name + " is not an element");
			}
			return result;
		}

		/// <summary>Converts an attribute string to the property's type.</summary>
		private object Convert(string text, Type type, XObject where)
		{
			string value = text.Trim();
			if (value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal))
			{
				if (value == "{x:Null}")
				{
					return null;
				}
				// Only {x:Null} is understood; StaticResource, Binding and other markup
				// extensions, which Silverlight resolves, throw here.
				throw Error(where, "unsupported markup extension " + value);
			}
			try
			{
				Type underlying = Nullable.GetUnderlyingType(type);
				Func<string, object> converter;
				if (underlying != null)
				{
					return value.Length == 0 ? null : this.Convert(value, underlying, where);
				}
				if (type == typeof(string) || type == typeof(object))
				{
					return text;
				}
				if (type.IsEnum)
				{
					return Enum.Parse(type, value, true);
				}
				if (Converters.TryGetValue(type, out converter))
				{
					return converter(value);
				}
				if (type.IsAssignableFrom(typeof(SolidColorBrush)))
				{
					return new SolidColorBrush(ParseColor(value));
				}
				if (type.IsAssignableFrom(typeof(BitmapImage)))
				{
					return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
				}
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException || e is NullReferenceException)
			{
				throw Error(where, "cannot read \"" + text + "\" as " + type.Name);
			}
			throw Error(where, "cannot convert text to " + type.Name);
		}

		private static double Number(string text)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		private static double[] Numbers(string text)
		{
			return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
		}

		private static Thickness ParseThickness(double[] n)
		{
			return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
		}

		private static GridLength ParseGridLength(string value)
		{
			if (value == "Auto")
			{
				return GridLength.Auto;
			}
			if (!value.EndsWith("*", StringComparison.Ordinal))
			{
				return new GridLength(Number(value));
			}
			return new GridLength(value == "*" ? 1 : Number(value.TrimEnd('*')), GridUnitType.Star);
		}

		/// <summary>Attribute text to value, by the property's type.</summary>
		private static readonly Dictionary<Type, Func<string, object>> Converters = new Dictionary<Type, Func<string, object>>
		{
			[typeof(double)] = v => v == "Auto" ? double.NaN : Number(v),
			[typeof(int)] = v => int.Parse(v, CultureInfo.InvariantCulture),
			[typeof(bool)] = v => bool.Parse(v),
			[typeof(Thickness)] = v => ParseThickness(Numbers(v)),
			[typeof(Point)] = v => new Point(Numbers(v)[0], Numbers(v)[1]),
			[typeof(Rect)] = v => new Rect(Numbers(v)[0], Numbers(v)[1], Numbers(v)[2], Numbers(v)[3]),
			[typeof(Color)] = v => ParseColor(v),
			[typeof(Uri)] = v => new Uri(v, UriKind.RelativeOrAbsolute),
			[typeof(TimeSpan)] = v => TimeSpan.Parse(v, CultureInfo.InvariantCulture),
			[typeof(Duration)] = v => v == "Automatic" ? Duration.Automatic : v == "Forever" ? Duration.Forever : new Duration(TimeSpan.Parse(v, CultureInfo.InvariantCulture)),
			[typeof(GridLength)] = v => ParseGridLength(v),
			[typeof(FontWeight)] = v => typeof(FontWeights).GetProperty(v).GetValue(null),
			[typeof(FontFamily)] = v => new FontFamily(v),
			[typeof(Cursor)] = v => typeof(Cursors).GetProperty(v).GetValue(null),
			[typeof(PropertyPath)] = v => new PropertyPath(v),
		};

		private static Color ParseColor(string value)
		{
			if (value.StartsWith("#", StringComparison.Ordinal))
			{
				string hex = value.Substring(1);
				uint n = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (hex.Length == 6)
				{
					n |= 0xFF000000;
				}
				return Color.FromArgb((byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n);
			}
			PropertyInfo named = typeof(Colors).GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (named == null)
			{
				throw new FormatException("Unknown colour " + value);
			}
			return (Color)named.GetValue(null);
		}
	}
}
