/*
 * Property grid value editors built by parsing XAML control-template strings at runtime. Most
 * editors pass an x:Array resource keyed valueList to getComboEditorTemplate. That method splices
 * the array into a ComboBox template whose SelectedItem is bound to the property's Value and whose
 * IsEnabled follows IsReadOnly through BooleanConverter. loadTemplate turns each string into a
 * ControlTemplate and stores it in controlTemplate. Every editor derives from
 * PropertyControlEditor, so its constructor always parses the default list before a subclass's own
 * loadTemplate call replaces it.
 */
using System.Activities.Presentation.Model;
using System.Activities.Presentation.PropertyEditing;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SolmeNex.Controls
{
    public class PropertyGridEditors
    {
        /// <summary>
        /// Uses PropertyControlEditor for loadTemplate and controlTemplate. The combo template the
        /// base constructor stores is overwritten at the end of this constructor.
        /// </summary>
        public class CheckBoxEditor : PropertyControlEditor
        {
            public CheckBoxEditor():base()
            {
                // IsChecked binds Value two-way by default. The enabled state comes from
                // IsReadOnly through boolConverter with parameter False. The conv prefix needs the
                // SolmeNex assembly to be loadable when this is parsed.
                string str = @"
                <ControlTemplate
                    xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                    xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
                    xmlns:conv='clr-namespace:SolmeNex.Converters;assembly=SolmeNex'>
                    <ControlTemplate.Resources>                        
                        <conv:BooleanConverter x:Key='boolConverter' />
                    </ControlTemplate.Resources>
                    <CheckBox IsChecked='{Binding Value}' IsEnabled='{Binding IsReadOnly,Converter={StaticResource boolConverter},ConverterParameter=False}' Margin='2,0,0,0' VerticalAlignment='Center' HorizontalAlignment='Center'/>
                </ControlTemplate>";
                loadTemplate(str);
            }
        }
        /// <summary>
        /// The caller's text goes raw into ControlTemplate.Resources. It must be well-formed XAML
        /// using only the default, x, conv and sys prefixes declared here, and it must define a
        /// resource keyed valueList, or the ComboBox's StaticResource lookup fails when the
        /// template is parsed. Example: the ScopeComboEditor array yields a combo offering an empty
        /// string and GLOBAL.
        /// </summary>
        public static string getComboEditorTemplate(string arraytemplate)
        {
            // UpdateSourceTrigger=PropertyChanged writes a pick to Value as soon as the selection
            // changes. The items come from the array through Source, not from a path on the
            // DataContext.
            string template = @"
                <ControlTemplate
                    xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                    xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
                    xmlns:conv='clr-namespace:SolmeNex.Converters;assembly=SolmeNex'
                    xmlns:sys='clr-namespace:System;assembly=mscorlib'>
                    <ControlTemplate.Resources>" + arraytemplate + @"
                        <conv:BooleanConverter x:Key='boolConverter' />
                    </ControlTemplate.Resources>
                    <ComboBox BorderBrush='Transparent' BorderThickness='0'
                            IsEnabled='{Binding IsReadOnly,Converter={StaticResource boolConverter},ConverterParameter=False}' 
                            Margin='2,0,0,0' VerticalAlignment='Center' HorizontalAlignment='Stretch' 
                            ItemsSource='{Binding Source={StaticResource valueList}}' 
                            SelectedItem='{Binding Value,UpdateSourceTrigger=PropertyChanged}' />
                </ControlTemplate>";

            return template;
        }
        /// <summary>
        /// Base of every editor here. On its own, its template is a combo listing the strings
        /// below.
        /// </summary>
        public class PropertyControlEditor : PropertyValueEditor
        {
            /// <summary>
            /// Holds the template most recently parsed by loadTemplate; each call replaces it. It
            /// is null when the parsed root is not a ControlTemplate.
            /// </summary>
            public ControlTemplate controlTemplate { get; private set; }
            public PropertyControlEditor()
            {
                // The first entry is String.Empty, so an empty value is itself a selectable item.
                // The list is the same as ContentTypeComboEditor's.
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <x:Static Member='sys:String.Empty' />
                            <sys:String>FROM_ID</sys:String>
                            <sys:String>TO_ID</sys:String>
                            <sys:String>ACCOUNT</sys:String>
                            <sys:String>AMOUNT</sys:String>
                            <sys:String>CURRENCY</sys:String>
                            <sys:String>REFERENCE_NO</sys:String>
                            <sys:String>VALUE_DATE</sys:String>
                        </x:Array>");
                loadTemplate(template);
            }
            /// <summary>
            /// Encodes the string as UTF-8 and parses it with XamlReader.Load. Malformed XAML, or a
            /// type that cannot be resolved such as conv:BooleanConverter, throws during parsing
            /// instead of yielding null.
            /// </summary>
            protected void loadTemplate(string template)
            {
                // Load builds the whole object tree before it returns, so disposing the stream
                // afterwards leaves the template intact.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(template)))
                {
                    controlTemplate = XamlReader.Load(stream) as ControlTemplate;
                }
            }

        }
        /// <summary>
        /// The base constructor has already parsed this same list, so it is parsed and stored a
        /// second time here.
        /// </summary>
        public class ContentTypeComboEditor : PropertyControlEditor
        {
            public ContentTypeComboEditor()
            {
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <x:Static Member='sys:String.Empty' />
                            <sys:String>FROM_ID</sys:String>
                            <sys:String>TO_ID</sys:String>
                            <sys:String>ACCOUNT</sys:String>
                            <sys:String>AMOUNT</sys:String>
                            <sys:String>CURRENCY</sys:String>
                            <sys:String>REFERENCE_NO</sys:String>
                            <sys:String>VALUE_DATE</sys:String>
                        </x:Array>");
                loadTemplate(template);
            }
        }

        /// <summary>
        /// START and END plus an empty entry; an empty Value shows as the blank item.
        /// </summary>
        public class ExecuteOnComboEditor : PropertyControlEditor
        {
            public ExecuteOnComboEditor()
            {
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <x:Static Member='sys:String.Empty' />
                            <sys:String>START</sys:String>
                            <sys:String>END</sys:String>
                        </x:Array>");
                loadTemplate(template);
            }
        }

        public class ScopeComboEditor : PropertyControlEditor
        {
            public ScopeComboEditor()
            {
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <x:Static Member='sys:String.Empty' />
                            <sys:String>GLOBAL</sys:String>
                        </x:Array>");
                loadTemplate(template);
            }
        }

        public class ElementTypeComboEditor : PropertyControlEditor
        {
            public ElementTypeComboEditor() 
            {
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <x:Static Member='sys:String.Empty' />
                            <sys:String>XMLNode</sys:String>
                            <sys:String>XMLAttr</sys:String>
                            <sys:String>XMLNodeList</sys:String>
                        </x:Array>");
                loadTemplate(template);
            }
        }

        public class ConcatenateComboEditor : PropertyControlEditor
        {
            public ConcatenateComboEditor()
            {
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <x:Static Member='sys:String.Empty' />
                            <sys:String>YES</sys:String>
                            <sys:String>NO</sys:String>
                        </x:Array>");
                loadTemplate(template);
            }
        }

        public class JoinTypeComboEditor : PropertyControlEditor
        {
            public JoinTypeComboEditor()
            {
                // This list has no empty entry. A null or empty Value matches no item, so the
                // combo shows no selection until one is picked.
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <sys:String>Inner Join</sys:String>
                            <sys:String>Left Outer Join</sys:String>
                            <sys:String>Right Outer Join</sys:String>
                            <sys:String>Full Outer Join</sys:String>
                            <sys:String>Left Diff</sys:String>
                            <sys:String>Right Diff</sys:String>
                            <sys:String>Full Diff</sys:String>
                        </x:Array>");

                loadTemplate(template);
            }
        }

        public class JoinFormatTypeComboEditor : PropertyControlEditor
        {
            public JoinFormatTypeComboEditor()
            {
                // This list also has no empty entry; the three strings are the only choices, and a
                // pick goes straight to Value.
                string template = getComboEditorTemplate(@"
                        <x:Array x:Key='valueList' Type='{x:Type sys:String}'>
                            <sys:String>STAR</sys:String>
                            <sys:String>TAGVALUE</sys:String>
                            <sys:String>XML</sys:String>
                        </x:Array>");
                loadTemplate(template);
            }
        }
    }
}
