using System;
using System.Text;
using System.Globalization;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

namespace PrinoRia
{
    public class Localizer
    {
        ResourceManager rm;
        CultureInfo ci;
        public Localizer(string resourceName, int LanguageID)
        {
            try
            {
                rm = new ResourceManager(resourceName.ToString(), Assembly.GetExecutingAssembly());
                switch (LanguageID)
                {
                    case 1049://ru
                        ci = new CultureInfo("ru-RU");
                        break;
                    case 1033: ci = new CultureInfo("en-US"); break;//en-US English - United States
                    case 1036: ci = new CultureInfo("fr"); break;//fr
                    case 1043: ci = new CultureInfo("da"); break;//da
                    case 2057: ci = new CultureInfo("en-US"); break;//en-US English - United Kingdom
                    case 3081: ci = new CultureInfo("en-US"); break;//en-US English - Australia
                    case 3084: ci = new CultureInfo("fr"); break;//fr
                    case 4105: ci = new CultureInfo("en-US"); break;//en-US English - Canada
                    case 5129: ci = new CultureInfo("en-US"); break;//en-US English - New Zealand
                    case 5132: ci = new CultureInfo("fr"); break;//fr
                    case 6153: ci = new CultureInfo("en-US"); break; //en-US English - Ireland
                    case 6156: ci = new CultureInfo("fr"); break;//fr
                    case 7177: ci = new CultureInfo("en-US"); break;//en-US English - Southern Africa
                    case 7180: ci = new CultureInfo("fr"); break;//fr
                    case 8201: ci = new CultureInfo("en-US"); break;//en-US English - Jamaica
                    case 8204: ci = new CultureInfo("fr"); break;//fr fr - Reunion
                    case 9225: ci = new CultureInfo("en-US"); break;//en-US English - Caribbean
                    case 9228: ci = new CultureInfo("fr"); break;//fr
                    case 10249: ci = new CultureInfo("en-US"); break;//en-US English - Belize
                    case 10252: ci = new CultureInfo("fr"); break;//fr "fr - Senegal" (French)
                    case 11273: ci = new CultureInfo("en-US"); break;//en-US English - Trinidad and Tobago
                    case 11276: ci = new CultureInfo("fr"); break;//fr
                    case 12297: ci = new CultureInfo("en-US"); break;//en-US English - Zimbabwe
                    case 12300: ci = new CultureInfo("fr"); break;//fr
                    case 13321: ci = new CultureInfo("en-US"); break;//en-US English - Philippines
                    case 13324: ci = new CultureInfo("fr"); break;//fr
                    case 1031: ci = new CultureInfo("de-ch"); break;//de-ch "de - Germany" (German)
                    case 2055: ci = new CultureInfo("de-ch"); break;//de-ch "de - Switzerland" (German)
                    case 3079: ci = new CultureInfo("de-ch"); break;//de-ch "de-ch - Austria" (German)
                    case 4103: ci = new CultureInfo("de-ch"); break;//de-ch "de-ch - Luxembourg" (German)
                    case 5127: ci = new CultureInfo("de-ch"); break;//de-ch "de-ch - Liechtenstein" (German)
                    case 2067: ci = new CultureInfo("da"); break;//da
                    default: ci = new CultureInfo("en-US"); break; //en-US English - United States
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }
        ~Localizer()
        {
        }
        public string GetString(string name)
        {
            string s = "";
            try
            {
                s = rm.GetString(name, this.ci);
                if (s == null) s = "";
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
            return s;
        }
        void localizeButton(Form form, Control control)
        {
            try
            {
                Button b = control as Button;
                string s = GetString(form.Name + "." + b.Name + ".Caption");
                if (s != null && s.Length > 0)
                {
                    b.Text = s;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeLabel(Form form, Control control)
        {
            try
            {
                Label l = control as Label;
                if (l.Text == "") return;
                string s = GetString(form.Name + "." + l.Name + ".Text");
                if (s != null && s.Length > 0)
                {
                    l.Text = s;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeLinkLabel(Form form, Control control)
        {
            try
            {
                LinkLabel l = control as LinkLabel;
                if (l.Text == "") return;
                string s = GetString(form.Name + "." + l.Name + ".Text");
                if (s != null && s.Length > 0)
                {
                    l.Text = s;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeCheckBox(Form form, Control control)
        {
            try
            {
                CheckBox b = control as CheckBox;
                if (b.Text == "") return;
                string s = GetString(form.Name + "." + b.Name + ".Text");
                if (s != null && s.Length > 0)
                {
                    b.Text = s;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeCombobox(Form form, Control control)
        {
            try
            {
                ComboBox cb = control as ComboBox;
                string s = "";

                cb.Items.Clear();
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        s = Global.localizer.GetString(form.Name + "." + cb.Name + ".Item" + (i + 1).ToString());
                        if (s != null && s.Length > 0)
                        {
                            cb.Items.Add(s);
                        }
                        else break;
                    }
                    catch (Exception exc) { Logger.Log(exc); }
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeListView(Form form, Control control)
        {
            try
            {
                ListView lv = control as ListView;
                string s = "";

                lv.Items.Clear();
                for (int i = 0; i < lv.Columns.Count; i++)
                { 
                    s = Global.localizer.GetString(form.Name + "." + lv.Name + ".Column" + (i + 1).ToString());
                    if (s != null && s.Length > 0)
                    {
                        lv.Columns[i].Text = s;
                    }
                }
                for (int i = 0; i < 100; i++)
                {
                    s = Global.localizer.GetString(form.Name + "." + lv.Name + ".Item" + (i + 1).ToString());
                    if (s != null && s.Length > 0)
                    {
                        lv.Items.Add(s);
                        s = Global.localizer.GetString(form.Name + "." + lv.Name + ".Item" + (lv.Items.Count).ToString() + ".SubItem1");
                        if (s != null && s.Length > 0)
                        {
                            lv.Items[lv.Items.Count - 1].SubItems.Add(s);
                        }
                    }
                    else break;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeCheckedListBox(Form form, Control control)
        {
            try
            {
                CheckedListBox clb = control as CheckedListBox;
                string s = "";

                clb.Items.Clear();
                for (int i = 0; i < 100; i++)
                {
                    s = Global.localizer.GetString(form.Name + "." + clb.Name + ".Item" + (i + 1).ToString());
                    if (s != null && s.Length > 0)
                    {
                        clb.Items.Add(s);
                  }
                    else break;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeRichTextBox(Form form, Control control)
        {
            try
            {
                RichTextBox rtb = control as RichTextBox;
                string s = Global.localizer.GetString(form.Name + "." + rtb.Name + ".Text");
                if (s != null && s.Length > 0)
                {
                    rtb.Text = s;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeGroupBox(Form form, Control control)
        {
            try
            {
                GroupBox gb = control as GroupBox;
                gb.Text = Global.localizer.GetString(form.Name + "." + gb.Name + ".Text");
                for (int i = 0; i < gb.Controls.Count; i++)
                {
                    if (gb.Controls[i] as Label != null)
                    {
                        localizeLabel(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as LinkLabel != null)
                    {
                        localizeLinkLabel(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as CheckBox != null)
                    {
                        localizeCheckBox(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as Button != null)
                    {
                        localizeButton(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as ComboBox != null)
                    {
                        localizeCombobox(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as RadioButton != null)
                    {
                        localizeRadioButton(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as ListView != null)
                    {
                        localizeListView(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as Panel != null)
                    {
                        localizePanel(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as CheckedListBox != null)
                    {
                        localizeCheckedListBox(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as RichTextBox != null)
                    {
                        localizeRichTextBox(form, gb.Controls[i]);
                    }
                    if (gb.Controls[i] as GroupBox != null)
                    {
                        localizeGroupBox(form, gb.Controls[i]);
                    }
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizePanel(Form form, Control control)
        {
            try
            {
                Panel p = control as Panel;
                for (int i = 0; i < p.Controls.Count; i++)
                {
                    if (p.Controls[i] as Label != null)
                    {
                        localizeLabel(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as LinkLabel != null)
                    {
                        localizeLinkLabel(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as CheckBox != null)
                    {
                        localizeCheckBox(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as Button != null)
                    {
                        localizeButton(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as ComboBox != null)
                    {
                        localizeCombobox(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as RadioButton != null)
                    {
                        localizeRadioButton(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as ListView != null)
                    {
                        localizeListView(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as Panel != null)
                    {
                        localizePanel(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as CheckedListBox != null)
                    {
                        localizeCheckedListBox(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as RichTextBox != null)
                    {
                        localizeRichTextBox(form, p.Controls[i]);
                    }
                    if (p.Controls[i] as GroupBox != null)
                    {
                        localizeGroupBox(form, p.Controls[i]);
                    }
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        void localizeRadioButton(Form form, Control control)
        {
            try
            {
                RadioButton r = control as RadioButton;
                string s = Global.localizer.GetString(form.Name + "." + r.Name + ".Text");
                if (s != null && s.Length > 0)
                {
                    r.Text = s;
                }
            }
            catch (Exception exc) { Logger.Log(exc); }
        }
        public void LocalizeForm(Form form)
        {
            try
            {
                form.Text = GetString(form.Name + ".Caption");
                int c = form.Controls.Count;
                foreach (Control control in form.Controls)
                {
                    if (control as Label != null)
                    {
                        localizeLabel(form, control);
                    }
                    if (control as LinkLabel != null)
                    {
                        localizeLinkLabel(form, control);
                    }
                    if (control as CheckBox != null)
                    {
                        localizeCheckBox(form, control);
                    }
                    if (control as Button != null)
                    {
                        localizeButton(form, control);
                    }
                    if (control as ComboBox != null)
                    {
                        localizeCombobox(form, control);
                    }
                    if (control as RadioButton != null)
                    {
                        localizeRadioButton(form, control);
                    }
                    if (control as ListView != null)
                    {
                        localizeListView(form, control);
                    }
                    if (control as CheckedListBox != null)
                    {
                        localizeCheckedListBox(form, control);
                    }
                    if (control as Panel != null)
                    {
                        localizePanel(form, control);
                    }
                    if (control as RichTextBox != null)
                    {
                        localizeRichTextBox(form, control);
                    }
                    if (control as GroupBox != null)
                    {
                        localizeGroupBox(form, control);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(exc);
            }
        }
    }
}
