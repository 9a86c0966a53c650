// Stand-in for the host framework's function manager (DD.FM.Architecture): shows a dialog of the
// plug-in in a modal window, puts any other dialog to the user on the text console and reads the
// answer back, and records every dialog and function state change. Not the real framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GUILibraryInterfaces.DialogBox;
using Kernel.Library.Architecture;

namespace DD.FM.Architecture
{
    public class FunctionsManagerBrick : ArchitectureLayer.Architecture.IArchitectureElement
    {
        private readonly Assembly plugIn;
        private readonly TextReader input;
        private readonly TextWriter output;

        public FunctionsManagerBrick(Assembly plugIn, TextReader input, TextWriter output)
        {
            this.plugIn = plugIn;
            this.input = input;
            this.output = output;
            Dialogs = new List<KeyValuePair<string, object[]>>();
            FunctionStates = new List<string>();
        }

        public KernelBrick Kernel { get; set; }

        /// <summary>Every dialog shown: its id and its arguments.</summary>
        public List<KeyValuePair<string, object[]>> Dialogs { get; private set; }

        /// <summary>Every function state change: "function|element|property=value".</summary>
        public List<string> FunctionStates { get; private set; }

        public object[] DisplayComplexDialogBox(string dialogId, params object[] arguments)
        {
            return Display(dialogId, arguments, true);
        }

        public object[] DisplayComplexDialogBoxNoBorder(string dialogId, params object[] arguments)
        {
            return Display(dialogId, arguments, false);
        }

        public void ChangeFunctionState(string functionId, string elementId, string property, string value)
        {
            FunctionStates.Add(functionId + "|" + elementId + "|" + property + "=" + value);
            output.WriteLine("[function {0}|{1}] {2} = {3}", functionId, elementId, property, value);
        }

        /// <summary>
        /// Spells out a value: arrays and lists in brackets, other objects by their public properties.
        /// </summary>
        public static string Describe(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is IEnumerable)
            {
                return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Describe)) + "]";
            }
            return "{" + string.Join(", ", value.GetType().GetProperties().Select(p => p.Name + "=" + Describe(p.GetValue(value, null)))) + "}";
        }

        private object[] Display(string dialogId, object[] arguments, bool border)
        {
            Dialogs.Add(new KeyValuePair<string, object[]>(dialogId, arguments));
            Type dialogType = plugIn.GetTypes().FirstOrDefault(t => t.Name == dialogId && typeof(PSDialogBoxGeneric).IsAssignableFrom(t));
            if (dialogType != null)
            {
                return ShowWindow((PSDialogBoxGeneric)Activator.CreateInstance(dialogType), dialogId, arguments, border);
            }
            output.WriteLine("[dialog {0}] {1}", dialogId, Describe(arguments ?? new object[0]));
            output.Write("> ");
            string answer = input.ReadLine();
            output.WriteLine();
            int number;
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }
            return int.TryParse(answer.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? new object[] { number } : new object[] { answer.Trim() };
        }

        private static object[] ShowWindow(PSDialogBoxGeneric dialog, string dialogId, object[] arguments, bool border)
        {
            dialog.BuildLayout(dialogId);
            dialog.SetUserData(arguments);
            using (Form window = new Form())
            {
                window.Text = dialog.Title;
                window.FormBorderStyle = border ? FormBorderStyle.FixedDialog : FormBorderStyle.None;
                window.StartPosition = FormStartPosition.CenterScreen;
                window.ClientSize = dialog.Size;
                dialog.Dock = DockStyle.Fill;
                window.Controls.Add(dialog);
                window.ShowDialog();
            }
            return dialog.Result as object[];
        }
    }
}

namespace GUILibraryInterfaces.Common
{
    /// <summary>
    /// Binding of a widget property to a model attribute.
    /// </summary>
    public class PropertyModel
    {
        public enum OperationValue
        {
            None
        }

        public string AttributeName { get; set; }

        public string AttributeType { get; set; }

        public OperationValue Operation { get; set; }
    }
}

namespace GUILibraryInterfaces.DialogBox
{
    using System.Drawing;
    using GUILibraryInterfaces.Common;

    public enum DialogBoxStyle
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    /// <summary>The button clicked; each button raises its own number.</summary>
    public enum DialogBoxResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// A dialog the function manager shows: BuildLayout, SetUserData, then Result once it closes.
    /// </summary>
    public class PSDialogBoxGeneric : UserControl
    {
        public PSDialogBoxGeneric()
        {
            PSBackColor = new PropertyModel();
            PSVisible = new PropertyModel();
            PSWidgetIdentifer = new PropertyModel();
        }

        public object Result { get; set; }

        public string Title { get; set; }

        public PropertyModel PSBackColor { get; private set; }

        public PropertyModel PSVisible { get; private set; }

        public PropertyModel PSWidgetIdentifer { get; private set; }

        public virtual void BuildLayout(string context)
        {
            Result = new object[1];
        }

        public virtual void SetUserData(params object[] userData)
        {
        }

        public void CloseDialogBox()
        {
            Form window = FindForm();
            if (window != null)
            {
                window.Close();
            }
        }
    }

    /// <summary>
    /// The row of buttons of a dialog, as its style gives them.
    /// </summary>
    public class CommandBar : UserControl
    {
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        private DialogBoxStyle dialogBoxStyle;

        public CommandBar()
        {
            Controls.Add(buttons);
            DialogBoxStyle = DialogBoxStyle.Ok;
        }

        public delegate void CommandBarActionHandler(object sender, int result);

        public event CommandBarActionHandler ButtonClickedEvent;

        public DialogBoxStyle DialogBoxStyle
        {
            get
            {
                return dialogBoxStyle;
            }
            set
            {
                dialogBoxStyle = value;
                buttons.Controls.Clear();
                foreach (DialogBoxResult result in ButtonsOf(value).Reverse())
                {
                    Button button = new Button { Text = result.ToString(), Tag = (int)result, Size = new Size(75, 23) };
                    button.Click += (sender, e) =>
                    {
                        if (ButtonClickedEvent != null)
                        {
                            ButtonClickedEvent(this, (int)((Button)sender).Tag);
                        }
                    };
                    buttons.Controls.Add(button);
                }
            }
        }

        private static DialogBoxResult[] ButtonsOf(DialogBoxStyle style)
        {
            switch (style)
            {
                case DialogBoxStyle.OkCancel: return new[] { DialogBoxResult.Ok, DialogBoxResult.Cancel };
                case DialogBoxStyle.YesNo: return new[] { DialogBoxResult.Yes, DialogBoxResult.No };
                case DialogBoxStyle.YesNoCancel: return new[] { DialogBoxResult.Yes, DialogBoxResult.No, DialogBoxResult.Cancel };
                default: return new[] { DialogBoxResult.Ok };
            }
        }
    }
}

namespace Tools.Xml
{
    using System.Text;
    using System.Xml;

    /// <summary>
    /// XML buffers written into a string builder.
    /// </summary>
    public static class Writing
    {
        public static XmlWriter CreateXmlWriter(bool omitXmlDeclaration, bool indent, StringBuilder output)
        {
            return XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration, Indent = indent });
        }

        public static void StartBuffer(XmlWriter writer, string rootName)
        {
            writer.WriteStartElement(rootName);
        }

        public static void CloseBuffer(XmlWriter writer)
        {
            writer.WriteEndElement();
            writer.Close();
        }
    }
}
