// Stand-in for the Silverlight SDK's XAML code generation: for each .xaml with an x:Class it writes the
// partial class with an internal field per x:Name and an InitializeComponent that loads the .xaml
// through Application.LoadComponent and finds each field by name.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class XamlCodeGenerator : Task
{
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    [Required]
    public ITaskItem[] Pages { get; set; }

    [Required]
    public string AssemblyName { get; set; }

    [Required]
    public string OutputPath { get; set; }

    [Output]
    public ITaskItem[] Generated { get; set; }

    public override bool Execute()
    {
        var generated = new List<ITaskItem>();
        // A page whose code-behind writes its own InitializeComponent is marked GenerateCode="false".
        foreach (var page in Pages.Where(p => p.GetMetadata("GenerateCode") != "false"))
        {
            var root = XDocument.Load(page.ItemSpec).Root;
            var fullName = (string)root.Attribute(X + "Class");
            if (fullName == null)
                continue;
            var dot = fullName.LastIndexOf('.');
            var fields = root.Descendants().Where(e => e.Attribute(X + "Name") != null).ToList();
            var code = new StringBuilder();
            code.AppendLine("// Generated from " + page.ItemSpec + " by the Silverlight stand-in's XAML build step.");
            code.AppendLine("using System.Windows;\nusing System.Windows.Controls;\nusing System.Windows.Controls.Primitives;");
            code.AppendLine("using System.Windows.Media;\nusing System.Windows.Media.Animation;\nusing System.Windows.Shapes;\n");
            code.AppendLine("namespace " + fullName.Substring(0, dot) + "\n{\n    partial class " + fullName.Substring(dot + 1) + "\n    {");
            foreach (var field in fields)
                code.AppendLine("        internal " + TypeName(field.Name) + " " + field.Attribute(X + "Name").Value + ";");
            code.AppendLine("        private bool _contentLoaded;\n\n        public void InitializeComponent()\n        {");
            code.AppendLine("            if (_contentLoaded)\n                return;\n            _contentLoaded = true;");
            code.AppendLine("            Application.LoadComponent(this, new System.Uri(\"/" + AssemblyName + ";component/"
                + page.ItemSpec.Replace('\\', '/') + "\", System.UriKind.Relative));");
            foreach (var field in fields)
            {
                var name = field.Attribute(X + "Name").Value;
                code.AppendLine("            this." + name + " = (" + TypeName(field.Name) + ")this.FindName(\"" + name + "\");");
            }
            code.AppendLine("        }\n    }\n}");
            var path = Path.Combine(OutputPath, Path.GetFileNameWithoutExtension(page.ItemSpec) + ".g.cs");
            File.WriteAllText(path, code.ToString());
            generated.Add(new TaskItem(path));
        }
        Generated = generated.ToArray();
        return true;
    }

    // Types of the default namespace are found through the using directives above; a clr-namespace
    // prefix names its namespace.
    private static string TypeName(XName name)
    {
        const string clr = "clr-namespace:";
        if (!name.NamespaceName.StartsWith(clr))
            return name.LocalName;
        return "global::" + name.NamespaceName.Substring(clr.Length).Split(';')[0] + "." + name.LocalName;
    }
}
