/*
 * Translates the visible text of a Windows Forms form using a named resource set. The constructor
 * builds a ResourceManager over the executing assembly and picks one culture from a numeric
 * language ID, and GetString looks strings up in that culture. LocalizeForm sets the form caption,
 * then walks the form's controls and hands each one to a helper for its type. Each helper builds a
 * key of the form FormName.ControlName.Suffix and applies any non-empty string it finds. Panels
 * and group boxes recurse into their children, and every step logs and swallows its own
 * exceptions.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace PrinoRia
{
    public class Localizer
    {
        /// <summary>
        /// Both fields are assigned only in the constructor; if it throws, the error is logged and
        /// any field not yet assigned stays null.
        /// </summary>
        private ResourceManager rm;
        private CultureInfo ci;
		public Localizer(string resourceName, int LanguageID)
		{
			try
			{
				rm = new ResourceManager(resourceName, Assembly.GetExecutingAssembly());

				// Several English IDs map to en-US, the French ones to the neutral fr, the German
				// ones to de-ch and the Dutch ones to nl. Any unlisted ID, e.g. 0, falls to the
				// default en-US.
				switch( LanguageID )
				{
				case 1049:
					ci = new CultureInfo( "ru-RU" );
					break;

				case 1033: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 2057: //English-UK
					ci = new CultureInfo( "en-US" );
					break;

				case 1036: //French
					ci = new CultureInfo( "fr" );
					break;

				case 5129: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 3081: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 4105: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 6153: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 7177: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 8201: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 9225: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 10249: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 11273: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 12297: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 13321: //English
					ci = new CultureInfo( "en-US" );
					break;

				case 3084: //French-Canada
					ci = new CultureInfo( "fr" );
					break;

				case 5132: //French-Luxembourg
					ci = new CultureInfo( "fr" );
					break;

				case 6156: //French-Monaco
					ci = new CultureInfo( "fr" );
					break;

				case 7180: //French
					ci = new CultureInfo( "fr" );
					break;

				case 8204: //French
					ci = new CultureInfo( "fr" );
					break;

				case 9228: //French
					ci = new CultureInfo( "fr" );
					break;

				case 10252: //French
					ci = new CultureInfo( "fr" );
					break;

				case 11276: //French
					ci = new CultureInfo( "fr" );
					break;

				case 12300: //French
					ci = new CultureInfo( "fr" );
					break;

				case 13324: //French
					ci = new CultureInfo( "fr" );
					break;

                case 2055: //German
                    ci = new CultureInfo("de-ch");
					break;

                case 1031: //German
                    ci = new CultureInfo("de-ch");
					break;

				case 3079: //German
                    ci = new CultureInfo("de-ch");
					break;

                case 5127: //German
                    ci = new CultureInfo("de-ch");
					break;

                case 4103: //German
                    ci = new CultureInfo("de-ch");
					break;


                case 2067: //Dutch
                    ci = new CultureInfo("nl");
					break;

				case 1043: //Dutch
                    ci = new CultureInfo("nl");
					break;

				default :
                    ci = new CultureInfo("en-US");
					break;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		~Localizer()
		{
		}


		/// <summary>
		/// Returns the resource for name in the chosen culture, turning a missing key into an empty
		/// string. result starts empty and is replaced only by a successful lookup, so callers
		/// never get null, even when rm is null or the lookup throws.
		/// </summary>
		public string GetString( string name )
		{
			string result = "";
			try 
			{
				result = rm.GetString( name, ci );
				if( result == null ) result = "";
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
			return result;
		}

		private void localizeButton( Form form, Control control )
		{
			try
			{
				Button button = control as Button;
				// Buttons use the .Caption suffix where the other controls use .Text, e.g. btnOk
				// on MainForm reads MainForm.btnOk.Caption. Unlike labels, a button whose text is
				// empty is still looked up.
				string text = GetString( form.Name + "." + button.Name + ".Caption" );
				if( text != null && text.Length > 0 )
				{
					button.Text = text;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeLabel( Form form, Control control )
		{
			try
			{
				Label label = control as Label;
				// A label whose designer text is empty is left alone, so a blank label stays blank
				// even if a key exists for it.
				if( label.Text == "" ) return;
				string text = GetString( form.Name + "." + label.Name + ".Text" );
				if( text != null && text.Length > 0 )
				{
					label.Text = text;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeLinkLabel( Form form, Control control )
		{
			try
			{
				// A LinkLabel also passes the Label test in the dispatch loops, so it reaches both
				// this method and localizeLabel with the same key and ends up with the same text.
				LinkLabel label = control as LinkLabel;
				if( label.Text == "" ) return;
				string text = GetString( form.Name + "." + label.Name + ".Text" );
				if( text != null && text.Length > 0 )
				{
					label.Text = text;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeCheckBox( Form form, Control control )
		{
			try
			{
				CheckBox chk = control as CheckBox;
				// Same empty-text skip as labels.
				if( chk.Text == "" ) return;
				string text = GetString( form.Name + "." + chk.Name + ".Text" );
				if( text != null && text.Length > 0 )
				{
					chk.Text = text;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeCombobox( Form form, Control control )
		{
			try
			{
				ComboBox combo = control as ComboBox;
				string name;

				// Items are cleared first, so if there is no Item1 resource the combo ends up
				// empty rather than keeping its designer items.
				combo.Items.Clear();

				// Keys are 1-based and are read until the first missing or empty one, at most 100.
				// For example, Item1 and Item2 present and Item3 missing gives two items, and
				// Item4 is never read.
				for( int i = 0; i < 100; i ++ )
				{
					// The per-item try logs a failed lookup and moves on to the next index instead
					// of ending the list.
					try
					{
						// This lookup goes through Global.localizer rather than this instance, as
						// do the lookups in the list view, checked list, rich text, group box and
						// radio button helpers.
						name = Global.localizer.GetString( form.Name + "." + combo.Name + ".Item" + ( i + 1 ).ToString() );
						if( name != null && name.Length > 0)
						{
							combo.Items.Add( name );
						}
						else break;
					}
					catch( Exception Ex )
					{
						Logger.Log( Ex );
					}
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeListView( Form form, Control control )
		{
			try
			{
				ListView listView = control as ListView;
				string name;

				listView.Items.Clear();
				
				// Columns are relabeled in place by 1-based index, and a column with no key keeps
				// its current header.
				for( int i = 0; i < listView.Columns.Count; i ++ )
				{
					name = Global.localizer.GetString( form.Name + "." + listView.Name + ".Column" + ( i + 1 ).ToString() );
					if( name != null && name.Length > 0 )
					{
						listView.Columns[i].Text = name;
					}
				}
				
				for( int i = 0; i < 100; i ++ )
				{
					name = Global.localizer.GetString( form.Name + "." + listView.Name + ".Item" + ( i + 1 ).ToString() );
					if( name != null && name.Length > 0 )
					{
						listView.Items.Add( name );
						// add subitem
						name = Global.localizer.GetString( form.Name + "." + listView.Name + ".Item" + listView.Items.Count.ToString() + ".SubItem1" );
						if( name != null && name.Length > 0 )
						{
							listView.Items[listView.Items.Count - 1].SubItems.Add( name );
						}
					}
					else break;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeCheckedListBox( Form form, Control control )
		{
			try
			{
				CheckedListBox checkedListBox = control as CheckedListBox;
				string name;

				checkedListBox.Items.Clear();
				
				for( int i = 0; i < 100; i ++ )
				{
					// Same 1-based, stop-at-the-first-gap rule as the combo box, applied after the
					// existing items are cleared.
					name = Global.localizer.GetString( form.Name + "." + checkedListBox.Name + ".Item" + ( i + 1 ).ToString() );
					if( name != null && name.Length > 0 )
					{
						checkedListBox.Items.Add( name );
					}
					else break;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeRichTextBox( Form form, Control control )
		{
			try
			{
				RichTextBox richTextBox = control as RichTextBox;

				string text = Global.localizer.GetString( form.Name + "." + richTextBox.Name + ".Text" );
				if( text != null && text.Length > 0 )
				{
					// The text is replaced even when the box already holds text, because there is
					// no empty-text skip here.
					richTextBox.Text = text;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizeGroupBox( Form form, Control control )
		{
			try
			{
				GroupBox groupBox = control as GroupBox;
				
				string text = Global.localizer.GetString( form.Name + "." + groupBox.Name + ".Text" );
				if( text.Length > 0 ) groupBox.Text = text;

				// Children go through the same type tests as LocalizeForm, and nested panels and
				// group boxes recurse. The top-level form is passed down, so a label nested three
				// levels deep still reads FormName.LabelName.Text and container names never appear
				// in keys.
				for( int i = 0; i < groupBox.Controls.Count; i ++ )
				{
					if( groupBox.Controls[i] is Label ) localizeLabel(form, groupBox.Controls[i]);
					if(groupBox.Controls[i] is LinkLabel) localizeLinkLabel( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is CheckBox) localizeCheckBox( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is Button) localizeButton( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is ComboBox) localizeCombobox( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is RadioButton) localizeRadioButton( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is ListView) localizeListView( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is Panel) localizePanel( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is CheckedListBox) localizeCheckedListBox( form, groupBox.Controls[i] );
					if( groupBox.Controls[i] is RichTextBox ) localizeRichTextBox( form, groupBox.Controls[i] );
					if(groupBox.Controls[i] is GroupBox) localizeGroupBox( form, groupBox.Controls[i] );
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		private void localizePanel( Form form, Control control )
		{
			try
			{
				Panel panel = control as Panel;
				
				// Walks the children the same way as the group box helper but sets no text of its
				// own, because a panel has no caption key.
				for( int i = 0; i < panel.Controls.Count; i ++ )
				{
					if( panel.Controls[i] is Label) localizeLabel( form, panel.Controls[i] );
					if(panel.Controls[i] is LinkLabel) localizeLinkLabel( form, panel.Controls[i] );
					if(panel.Controls[i] is CheckBox) localizeCheckBox( form, panel.Controls[i] );
					if(panel.Controls[i] is Button) localizeButton( form, panel.Controls[i] );
					if(panel.Controls[i] is ComboBox) localizeCombobox( form, panel.Controls[i] );
					if(panel.Controls[i] is RadioButton) localizeRadioButton( form, panel.Controls[i] );
					if(panel.Controls[i] is ListView) localizeListView( form, panel.Controls[i] );
					if(panel.Controls[i] is Panel) localizePanel( form, panel.Controls[i] );
					if(panel.Controls[i] is CheckedListBox) localizeCheckedListBox( form, panel.Controls[i] );
					if( panel.Controls[i] is RichTextBox ) localizeRichTextBox( form, panel.Controls[i] );
					if(panel.Controls[i] is GroupBox) localizeGroupBox( form, panel.Controls[i] );
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}


		private void localizeRadioButton( Form form, Control control )
		{
			try
			{
				RadioButton radio = control as RadioButton;
				// Radio buttons use .Text and, like buttons, are looked up even when their current
				// text is empty.
				string text = Global.localizer.GetString( form.Name + "." + radio.Name + ".Text" );
				if( text != null && text.Length > 0 )
				{
					radio.Text = text;
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}

		public void LocalizeForm( Form form )
		{
			try
			{
				// The form caption key is FormName.Caption; an empty result leaves the designer
				// title in place.
				string caption = GetString( form.Name + ".Caption" );
				if( caption.Length > 0 ) form.Text = caption;

				Control c;
				// Only direct children are visited here, and descent happens only through Panel
				// and GroupBox, so controls inside any other container keep their text. A control
				// that matches none of the tests is skipped. Each helper catches its own
				// exceptions, so one failing control does not stop the loop.
				for( int i = 0; i < form.Controls.Count; i ++ )
				{
					c = form.Controls[i];
					
					if( c is Label) localizeLabel( form, c );
					if(c is LinkLabel) localizeLinkLabel( form, c );
					if(c is CheckBox) localizeCheckBox( form, c );
					if(c is Button) localizeButton( form, c );
					if(c is ComboBox) localizeCombobox( form, c );
					if(c is RadioButton) localizeRadioButton( form, c );
					if(c is ListView) localizeListView( form, c );
					if(c is CheckedListBox) localizeCheckedListBox( form, c );
					if(c is Panel) localizePanel( form, c );
					if( c is RichTextBox) localizeRichTextBox( form, c );
					if(c is GroupBox) localizeGroupBox( form, c );
				}
			}
			catch( Exception Ex )
			{
				Logger.Log( Ex );
			}
		}
    }
}
