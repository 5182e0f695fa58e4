// Stand-in for the WinUI XAML compiler's first pass, used where the Windows-only XAML compiler can't
// run (its XamlCompiler.exe is a Windows program). For each .xaml with x:Class it writes what that pass
// writes into <Name>.g.i.cs: the partial class deriving from the root element's type, with
// InitializeComponent(), a field per x:Name typed as its element, and the Bindings member that x:Bind
// code-behind calls. Nothing is loaded: WinUI does not run here, so InitializeComponent loads no markup.
// Like the real compiler it fails on markup that is not XML or names unknown types. On Windows the
// real XAML compiler runs instead and this generator is not referenced.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace XamlFirstPass;

[Generator(LanguageNames.CSharp)]
public sealed class XamlFirstPassGenerator : IIncrementalGenerator
{
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var files = context.AdditionalTextsProvider
            .Where(file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            .Select((file, cancel) => (file.Path, Text: file.GetText(cancel)?.ToString() ?? ""));
        context.RegisterSourceOutput(files.Collect().Combine(context.CompilationProvider),
            (output, input) => new Pass(output, input.Right, input.Left).Run());
    }
}

internal static class Rules
{
    private const string Category = "XamlFirstPass";

    public static readonly DiagnosticDescriptor NotXml = new("XFP0001", "XAML is not well-formed",
        "{0}", Category, DiagnosticSeverity.Error, true);

    public static readonly DiagnosticDescriptor UnknownType = new("XFP0002", "Unknown XAML type",
        "The type '{0}' was not found: no type {1} in {2}", Category, DiagnosticSeverity.Error, true);

    public static readonly DiagnosticDescriptor DuplicateName = new("XFP0003", "Duplicate x:Name",
        "The name '{0}' is already used in this XAML scope", Category, DiagnosticSeverity.Error, true);

    public static readonly DiagnosticDescriptor DuplicateClass = new("XFP0004", "Duplicate x:Class",
        "The class '{0}' is already defined by another XAML file", Category, DiagnosticSeverity.Error, true);
}

/// <summary>A type named in XAML: a compiled type, or an x:Class that no code declares yet.</summary>
internal sealed class XamlType
{
    public XamlType(string fullName, INamedTypeSymbol? symbol)
    {
        FullName = fullName;
        Symbol = symbol;
    }

    public string FullName { get; }

    public INamedTypeSymbol? Symbol { get; }

    public string Code => Symbol is null ? "global::" + FullName : Symbol.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
}

internal sealed class Pass
{
    private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    private const string Language = "http://schemas.microsoft.com/winfx/2006/xaml";
    private const string Compatibility = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    private static readonly Dictionary<string, string> LanguageTypes = new()
    {
        ["String"] = "System.String", ["Boolean"] = "System.Boolean", ["Double"] = "System.Double",
        ["Int32"] = "System.Int32", ["Int64"] = "System.Int64", ["Single"] = "System.Single",
        ["Object"] = "System.Object", ["Char"] = "System.Char", ["Byte"] = "System.Byte",
        ["Uri"] = "System.Uri", ["TimeSpan"] = "System.TimeSpan",
    };

    private readonly SourceProductionContext output;
    private readonly Compilation compilation;
    private readonly ImmutableArray<(string Path, string Text)> files;
    private readonly HashSet<string> xamlClasses = new(StringComparer.Ordinal);
    private readonly Dictionary<string, XamlType?> roots = new(StringComparer.Ordinal);
    private readonly List<string> winui;
    private readonly INamedTypeSymbol? frameworkTemplate;
    private string path = "";

    public Pass(SourceProductionContext output, Compilation compilation, ImmutableArray<(string Path, string Text)> files)
    {
        this.output = output;
        this.compilation = compilation;
        this.files = files;
        frameworkTemplate = compilation.GetTypeByMetadataName("Microsoft.UI.Xaml.FrameworkTemplate");
        // The presentation XML namespace stands for every Microsoft.UI.Xaml namespace; Controls and the
        // root come first, as most elements live there.
        winui = new List<string>();
        var xaml = compilation.GlobalNamespace.GetNamespaceMembers().FirstOrDefault(ns => ns.Name == "Microsoft")?
            .GetNamespaceMembers().FirstOrDefault(ns => ns.Name == "UI")?
            .GetNamespaceMembers().FirstOrDefault(ns => ns.Name == "Xaml");
        if (xaml is not null)
        {
            Collect(xaml, winui);
        }

        winui = winui.OrderBy(ns => ns == "Microsoft.UI.Xaml.Controls" ? 0 : ns == "Microsoft.UI.Xaml" ? 1 : 2)
            .ThenBy(ns => ns, StringComparer.Ordinal).ToList();
    }

    public void Run()
    {
        var documents = new List<(string Path, XElement Root)>();
        foreach (var (filePath, text) in files)
        {
            try
            {
                documents.Add((filePath, XDocument.Parse(text, LoadOptions.SetLineInfo).Root!));
            }
            catch (XmlException failure)
            {
                path = filePath;
                Report(Rules.NotXml, failure.LineNumber, failure.LinePosition, failure.Message);
            }
        }

        foreach (var (_, root) in documents)
        {
            if (ClassOf(root) is { } name)
            {
                xamlClasses.Add(name);
            }
        }

        foreach (var (_, root) in documents)
        {
            if (ClassOf(root) is { } name)
            {
                roots[name] = Resolve(root.Name);
            }
        }

        var emitted = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (filePath, root) in documents)
        {
            if (ClassOf(root) is { } name)
            {
                path = filePath;
                if (emitted.Add(name))
                {
                    new Page(this, root, name).Emit();
                }
                else
                {
                    Report(Rules.DuplicateClass, root, name);
                }
            }
        }
    }

    private static void Collect(INamespaceSymbol ns, List<string> into)
    {
        if (ns.GetTypeMembers().Any())
        {
            into.Add(ns.ToDisplayString());
        }

        foreach (var inner in ns.GetNamespaceMembers())
        {
            Collect(inner, into);
        }
    }

    private static string? ClassOf(XElement root) => (string?)root.Attribute(XName.Get("Class", Language));

    /// <summary>The CLR namespaces an XML namespace stands for.</summary>
    private IEnumerable<string> ClrNamespaces(string xmlns)
    {
        if (xmlns == Presentation)
        {
            return winui;
        }

        if (xmlns.StartsWith("using:", StringComparison.Ordinal))
        {
            return new[] { xmlns.Substring("using:".Length) };
        }

        if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
        {
            return new[] { xmlns.Substring("clr-namespace:".Length).Split(';')[0] };
        }

        return Array.Empty<string>();
    }

    /// <summary>The type an element or a prefixed type name stands for, or null (reported by the caller).</summary>
    public XamlType? Resolve(XName name)
    {
        if (name.NamespaceName == Language)
        {
            return LanguageTypes.TryGetValue(name.LocalName, out var builtin)
                ? new XamlType(builtin, compilation.GetTypeByMetadataName(builtin))
                : null;
        }

        foreach (var ns in ClrNamespaces(name.NamespaceName))
        {
            var full = ns + "." + name.LocalName;
            var symbol = compilation.GetTypeByMetadataName(full);
            if (symbol is not null || xamlClasses.Contains(full))
            {
                return new XamlType(full, symbol);
            }
        }

        return null;
    }

    /// <summary>
    /// For the field of an element whose type is not found (already reported): the one type of that
    /// name that the project declares, if there is exactly one, so its uses in code still bind.
    /// </summary>
    public XamlType? Fallback(XName name)
    {
        var found = new List<string>(xamlClasses.Where(full => full.EndsWith("." + name.LocalName, StringComparison.Ordinal)));
        Declared(compilation.Assembly.GlobalNamespace, name.LocalName, found);
        var distinct = found.Distinct(StringComparer.Ordinal).ToList();
        return distinct.Count == 1 ? new XamlType(distinct[0], compilation.GetTypeByMetadataName(distinct[0])) : null;
    }

    private static void Declared(INamespaceSymbol ns, string name, List<string> into)
    {
        into.AddRange(ns.GetTypeMembers(name).Where(type => type.Arity == 0).Select(type => type.ToDisplayString()));
        foreach (var inner in ns.GetNamespaceMembers())
        {
            Declared(inner, name, into);
        }
    }

    /// <summary>A type written in an attribute value, "prefix:Name" or "Name" in the default namespace.</summary>
    public XamlType? ResolveWritten(XElement scope, string written, out XName name)
    {
        written = written.Trim();
        var colon = written.IndexOf(':');
        var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(written.Substring(0, colon));
        name = XName.Get(colon < 0 ? written : written.Substring(colon + 1), ns?.NamespaceName ?? "");
        return ns is null ? null : Resolve(name);
    }

    public void ReportUnknownType(IXmlLineInfo at, string written, XName name) =>
        Report(Rules.UnknownType, at, written, name.LocalName,
            name.NamespaceName == Presentation ? "the WinUI namespaces"
            : ClrNamespaces(name.NamespaceName).FirstOrDefault() is { } ns ? "namespace " + ns
            : "XML namespace '" + name.NamespaceName + "'");

    public bool IsTemplate(XamlType? type) => DerivesFrom(type, frameworkTemplate);

    public bool DerivesFrom(XamlType? type, string metadataName) => DerivesFrom(type, compilation.GetTypeByMetadataName(metadataName));

    private bool DerivesFrom(XamlType? type, INamedTypeSymbol? ancestor)
    {
        for (ITypeSymbol? symbol = type?.Symbol; symbol is not null && ancestor is not null; symbol = BaseOf(symbol))
        {
            if (SymbolEqualityComparer.Default.Equals(symbol, ancestor))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The base type; for an x:Class whose code-behind names no base, the type of its XAML root (the
    /// base the generated part gives it, which this generator cannot see in the compilation).
    /// </summary>
    private ITypeSymbol? BaseOf(ITypeSymbol type) =>
        type.TypeKind == TypeKind.Class && type.BaseType?.SpecialType == SpecialType.System_Object
            && roots.TryGetValue(type.ToDisplayString(), out var root) && root?.Symbol is { } xamlBase
            && !SymbolEqualityComparer.Default.Equals(xamlBase, type)
            ? xamlBase
            : type.BaseType;

    public void Report(DiagnosticDescriptor rule, IXmlLineInfo at, params object[] arguments) =>
        Report(rule, at.HasLineInfo() ? at.LineNumber : 1, at.HasLineInfo() ? at.LinePosition : 1, arguments);

    private void Report(DiagnosticDescriptor rule, int line, int column, params object[] arguments)
    {
        var position = new LinePosition(Math.Max(0, line - 1), Math.Max(0, column - 1));
        output.ReportDiagnostic(Diagnostic.Create(rule,
            Location.Create(path, default, new LinePositionSpan(position, position)), arguments));
    }

    public void Add(string hintName, string source) => output.AddSource(hintName, SourceText.From(source, Encoding.UTF8));

    public string Path => path;

    public static bool IsIgnorable(XElement element, XNamespace ns)
    {
        if (ns == XNamespace.None || ns.NamespaceName == Presentation || ns.NamespaceName == Language)
        {
            return false;
        }

        if (ns.NamespaceName == Compatibility)
        {
            return true;
        }

        for (var scope = element; scope is not null; scope = scope.Parent)
        {
            var ignorable = (string?)scope.Attribute(XName.Get("Ignorable", Compatibility));
            if (ignorable is not null && ignorable.Split(' ').Any(prefix => scope.GetNamespaceOfPrefix(prefix) == ns))
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsLanguage(XNamespace ns) => ns.NamespaceName == Language;
}

/// <summary>One XAML file with x:Class: its class, fields and the checks of its markup.</summary>
internal sealed class Page
{
    private readonly Pass pass;
    private readonly XElement root;
    private readonly string className;
    private readonly List<(string Name, XamlType? Type, string Modifier)> fields = new();
    private readonly Dictionary<string, XamlType?> names = new(StringComparer.Ordinal);
    private bool bindsAtRoot;

    public Page(Pass pass, XElement root, string className)
    {
        this.pass = pass;
        this.root = root;
        this.className = className;
    }

    public void Emit()
    {
        var rootType = pass.Resolve(root.Name);
        if (rootType is null)
        {
            pass.ReportUnknownType(root, root.Name.LocalName, root.Name);
        }

        CollectNames(root, rootType, inTemplate: false);
        Walk(root, rootType, inTemplate: false);

        var dot = className.LastIndexOf('.');
        var ns = dot < 0 ? null : className.Substring(0, dot);
        var name = className.Substring(dot + 1);
        var file = System.IO.Path.GetFileName(pass.Path);
        var code = new StringBuilder();
        code.AppendLine("// <auto-generated>");
        code.AppendLine("// Made by XamlFirstPass (stubs/XamlFirstPass), the stand-in for the WinUI XAML compiler's first");
        code.AppendLine("// pass used where the Windows-only XAML compiler can't run, from " + file + ".");
        code.AppendLine("// </auto-generated>");
        if (ns is not null)
        {
            code.AppendLine("namespace " + ns);
            code.AppendLine("{");
        }

        // Like the real pass 2 (the .g.cs), every page but the Application connects its markup
        // through IComponentConnector.
        var isApplication = pass.DerivesFrom(rootType, "Microsoft.UI.Xaml.Application");
        var isWindow = pass.DerivesFrom(rootType, "Microsoft.UI.Xaml.Window");
        var bases = new List<string>();
        if (rootType is not null)
        {
            bases.Add(rootType.Code);
        }

        if (!isApplication)
        {
            bases.Add("global::Microsoft.UI.Xaml.Markup.IComponentConnector");
        }

        code.AppendLine("    partial class " + name + (bases.Count == 0 ? "" : " : " + string.Join(", ", bases)));
        code.AppendLine("    {");
        if (fields.Count > 0)
        {
            code.AppendLine("#pragma warning disable 0169, 0649");
            foreach (var field in fields)
            {
                code.AppendLine("        [global::System.CodeDom.Compiler.GeneratedCodeAttribute(\"XamlFirstPass\", \"1.0\")]");
                code.AppendLine("        " + field.Modifier + " " + (field.Type?.Code ?? "global::Microsoft.UI.Xaml.DependencyObject") + " " + field.Name + ";");
            }

            code.AppendLine("#pragma warning restore 0169, 0649");
        }

        code.AppendLine("        private bool _contentLoaded;");
        code.AppendLine();
        code.AppendLine("        /// <summary>InitializeComponent()</summary>");
        code.AppendLine("        public void InitializeComponent()");
        code.AppendLine("        {");
        code.AppendLine("            if (_contentLoaded)");
        code.AppendLine("                return;");
        code.AppendLine();
        code.AppendLine("            _contentLoaded = true;");
        code.AppendLine("            // On Windows this loads ms-appx:///" + file + "; here no markup is loaded"
            + (fields.Count > 0 ? ", so the named elements stay unset" : "")
            + (bindsAtRoot ? " and the bindings have nothing to update." : "."));
        if (bindsAtRoot)
        {
            code.AppendLine("            Bindings = new " + name + "_Bindings();");
        }

        code.AppendLine("        }");
        if (!isApplication)
        {
            code.AppendLine();
            code.AppendLine("        /// <summary>Connects the loaded markup's elements; no markup is loaded here, so it is never called.</summary>");
            code.AppendLine("        public void Connect(int connectionId, object target)");
            code.AppendLine("        {");
            code.AppendLine("            _contentLoaded = true;");
            code.AppendLine("        }");
            code.AppendLine();
            code.AppendLine("        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target) => null;");
        }

        if (bindsAtRoot)
        {
            code.AppendLine();
            code.AppendLine("        private interface I" + name + "_Bindings");
            code.AppendLine("        {");
            code.AppendLine("            void Initialize();");
            code.AppendLine("            void Update();");
            code.AppendLine("            void StopTracking();");
            code.AppendLine("            void DisconnectUnloadedObject(int connectionId);");
            code.AppendLine("        }");
            code.AppendLine();
            code.AppendLine("#pragma warning disable 0169");
            code.AppendLine("        private I" + name + "_Bindings Bindings;");
            code.AppendLine("#pragma warning restore 0169");
            code.AppendLine();
            code.AppendLine("        /// <summary>The x:Bind bindings of a page whose markup is not loaded: there is nothing to bind.</summary>");
            code.AppendLine("        private sealed class " + name + "_Bindings : I" + name + "_Bindings");
            code.AppendLine("        {");
            code.AppendLine("            public void Initialize() { }");
            code.AppendLine("            public void Update() { }");
            code.AppendLine("            public void StopTracking() { }");
            code.AppendLine("            public void DisconnectUnloadedObject(int connectionId) { }");
            if (isWindow)
            {
                // A Window has no Loading event: the real bindings start on Activated.
                code.AppendLine("            public void Activated(object sender, global::Microsoft.UI.Xaml.WindowActivatedEventArgs args) => Initialize();");
            }

            code.AppendLine("        }");
        }

        code.AppendLine("    }");
        if (ns is not null)
        {
            code.AppendLine("}");
        }

        pass.Add(className + ".g.i.cs", code.ToString());
    }

    /// <summary>The x:Name fields of the page's own scope (template content has scopes of its own).</summary>
    private void CollectNames(XElement element, XamlType? type, bool inTemplate)
    {
        if (Pass.IsIgnorable(element, element.Name.Namespace))
        {
            return;
        }

        if (element.Name.LocalName.Contains('.'))
        {
            foreach (var child in element.Elements())
            {
                CollectNames(child, pass.Resolve(child.Name), inTemplate);
            }

            return;
        }

        var name = (string?)element.Attributes().FirstOrDefault(attribute =>
            attribute.Name.LocalName == "Name" && (Pass.IsLanguage(attribute.Name.Namespace) || attribute.Name.Namespace == XNamespace.None));
        if (name is not null && element != root && !inTemplate)
        {
            if (names.ContainsKey(name))
            {
                pass.Report(Rules.DuplicateName, element, name);
            }
            else
            {
                var modifier = ((string?)element.Attributes().FirstOrDefault(attribute =>
                    attribute.Name.LocalName == "FieldModifier" && Pass.IsLanguage(attribute.Name.Namespace)))?.ToLowerInvariant();
                type ??= pass.Fallback(element.Name);
                names[name] = type;
                fields.Add((name, type, modifier switch
                {
                    "public" or "internal" or "protected" or "private" => modifier,
                    "notpublic" => "internal",
                    _ => "private",
                }));
            }
        }

        var inner = inTemplate || pass.IsTemplate(type);
        foreach (var child in element.Elements())
        {
            CollectNames(child, pass.Resolve(child.Name), inner);
        }
    }

    private void Walk(XElement element, XamlType? type, bool inTemplate)
    {
        if (Pass.IsIgnorable(element, element.Name.Namespace))
        {
            return;
        }

        if (element.Name.LocalName.Contains('.'))
        {
            // Property-element syntax (Grid.RowDefinitions) sets a member; it is no element type.
            var split = element.Name.LocalName.LastIndexOf('.');
            var owner = pass.Resolve(element.Name.Namespace + element.Name.LocalName.Substring(0, split));
            if (owner is null)
            {
                var ownerName = element.Name.Namespace + element.Name.LocalName.Substring(0, split);
                pass.ReportUnknownType(element, ownerName.LocalName, ownerName);
            }

            foreach (var child in element.Elements())
            {
                Walk(child, pass.Resolve(child.Name), inTemplate);
            }

            return;
        }

        if (element != root && type is null)
        {
            pass.ReportUnknownType(element, element.Name.LocalName, element.Name);
        }

        var isTemplate = pass.IsTemplate(type);
        if (isTemplate)
        {
            var written = (string?)element.Attributes().FirstOrDefault(attribute =>
                attribute.Name.LocalName == "DataType" && Pass.IsLanguage(attribute.Name.Namespace));
            if (written is not null && pass.ResolveWritten(element, written, out var dataTypeName) is null)
            {
                pass.ReportUnknownType(element, written, dataTypeName);
            }
        }

        foreach (var attribute in element.Attributes())
        {
            if (attribute.IsNamespaceDeclaration || Pass.IsLanguage(attribute.Name.Namespace) || Pass.IsIgnorable(element, attribute.Name.Namespace))
            {
                continue;
            }

            if (!(inTemplate || isTemplate) && IsBind(element, attribute.Value.Trim()))
            {
                bindsAtRoot = true;
            }

            CheckOwner(element, attribute);
        }

        foreach (var child in element.Elements())
        {
            Walk(child, pass.Resolve(child.Name), inTemplate || isTemplate);
        }
    }

    /// <summary>Whether the value is an {x:Bind ...}.</summary>
    private static bool IsBind(XElement element, string value)
    {
        if (!value.StartsWith("{", StringComparison.Ordinal) || !value.EndsWith("}", StringComparison.Ordinal))
        {
            return false;
        }

        var body = value.Substring(1, value.Length - 2).Trim();
        var end = 0;
        while (end < body.Length && !char.IsWhiteSpace(body[end]) && body[end] != ',')
        {
            end++;
        }

        var extension = body.Substring(0, end);
        var colon = extension.IndexOf(':');
        return colon >= 0 && extension.Substring(colon + 1) == "Bind"
            && Pass.IsLanguage(element.GetNamespaceOfPrefix(extension.Substring(0, colon)) ?? XNamespace.None);
    }

    /// <summary>Checks that an attached member's owner (Grid.Row's Grid) is a known type.</summary>
    private void CheckOwner(XElement element, XAttribute attribute)
    {
        var local = attribute.Name.LocalName;
        var dot = local.LastIndexOf('.');
        if (dot < 0)
        {
            return;
        }

        var ownerNs = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
        var ownerName = ownerNs + local.Substring(0, dot);
        if (pass.Resolve(ownerName) is null)
        {
            pass.ReportUnknownType(attribute, ownerName.LocalName, ownerName);
        }
    }
}
