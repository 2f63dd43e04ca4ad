namespace PrinoRia {
    /// <summary>
    ///   Класс ресурса со строгой типизацией, предназначенный, в частности, для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан средством StronglyTypedResourceBuilder
    // с помощью таких средств, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class languages {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal languages() {
        }
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrinoRia.languages", typeof(languages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string DigestBodyPart1 {
            get {
                return ResourceManager.GetString("DigestBodyPart1", resourceCulture);
            }
        }
        internal static string DigestBodyPart2 {
            get {
                return ResourceManager.GetString("DigestBodyPart2", resourceCulture);
            }
        }
        internal static string DigestBodyPart3 {
            get {
                return ResourceManager.GetString("DigestBodyPart3", resourceCulture);
            }
        }
        internal static string DigestBodyPart4 {
            get {
                return ResourceManager.GetString("DigestBodyPart4", resourceCulture);
            }
        }
        internal static string DigestCaption {
            get {
                return ResourceManager.GetString("DigestCaption", resourceCulture);
            }
        }
        internal static string DigestFolderName {
            get {
                return ResourceManager.GetString("DigestFolderName", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_Cancelbutton_Caption {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.Cancelbutton.Caption", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_Caption {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.Caption", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_CaptionLabel_Text {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.CaptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_DeleteButton_Caption {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.DeleteButton.Caption", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_DescriptionLabel_Text {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.DescriptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_OkButton_Caption {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.OkButton.Caption", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item1 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item1", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item10 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item10", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item11 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item11", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item2 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item2", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item3 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item3", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item4 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item4", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item5 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item5", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item6 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item6", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item7 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item7", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item8 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item8", resourceCulture);
            }
        }
        internal static string okiDigestIssuesForm_PeriodCombobox_Item9 {
            get {
                return ResourceManager.GetString("okiDigestIssuesForm.PeriodCombobox.Item9", resourceCulture);
            }
        }
        internal static string okiDigestViewer_Caption {
            get {
                return ResourceManager.GetString("okiDigestViewer.Caption", resourceCulture);
            }
        }
        internal static string okiDigestViewer_label1_Text {
            get {
                return ResourceManager.GetString("okiDigestViewer.label1.Text", resourceCulture);
            }
        }
        internal static string okiDigestViewer_label2_Text {
            get {
                return ResourceManager.GetString("okiDigestViewer.label2.Text", resourceCulture);
            }
        }
        internal static string okiDigestViewer_label3_Text {
            get {
                return ResourceManager.GetString("okiDigestViewer.label3.Text", resourceCulture);
            }
        }
        internal static string okiHelpForm_BuyButton_Caption {
            get {
                return ResourceManager.GetString("okiHelpForm.BuyButton.Caption", resourceCulture);
            }
        }
        internal static string okiHelpForm_Cancelbutton_Caption {
            get {
                return ResourceManager.GetString("okiHelpForm.Cancelbutton.Caption", resourceCulture);
            }
        }
        internal static string okiHelpForm_Caption {
            get {
                return ResourceManager.GetString("okiHelpForm.Caption", resourceCulture);
            }
        }
        internal static string okiHelpForm_documentationLinkLabel_Text {
            get {
                return ResourceManager.GetString("okiHelpForm.documentationLinkLabel.Text", resourceCulture);
            }
        }
        internal static string okiHelpForm_label1_Text {
            get {
                return ResourceManager.GetString("okiHelpForm.label1.Text", resourceCulture);
            }
        }
        internal static string okiHelpForm_label2_Text {
            get {
                return ResourceManager.GetString("okiHelpForm.label2.Text", resourceCulture);
            }
        }
        internal static string okiHelpForm_label3_Text {
            get {
                return ResourceManager.GetString("okiHelpForm.label3.Text", resourceCulture);
            }
        }
        internal static string okiHelpForm_label4_Text {
            get {
                return ResourceManager.GetString("okiHelpForm.label4.Text", resourceCulture);
            }
        }
        internal static string okiHelpForm_OkButton_Caption {
            get {
                return ResourceManager.GetString("okiHelpForm.OkButton.Caption", resourceCulture);
            }
        }
        internal static string okiHelpForm_QuestionLinkLabel_Text {
            get {
                return ResourceManager.GetString("okiHelpForm.QuestionLinkLabel.Text", resourceCulture);
            }
        }
        internal static string okiHelpForm_Statistics_Caption {
            get {
                return ResourceManager.GetString("okiHelpForm.Statistics.Caption", resourceCulture);
            }
        }
        internal static string okiHelpForm_WebsiteLinkLabel_Text {
            get {
                return ResourceManager.GetString("okiHelpForm.WebsiteLinkLabel.Text", resourceCulture);
            }
        }
        internal static string okiManageDigests_AddDigestButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.AddDigestButton.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_cancelButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.cancelButton.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_CaptionLabel_Text {
            get {
                return ResourceManager.GetString("okiManageDigests.CaptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiManageDigests_DescriptionLabel_Text {
            get {
                return ResourceManager.GetString("okiManageDigests.DescriptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiManageDigests_DigestsList_Column1 {
            get {
                return ResourceManager.GetString("okiManageDigests.DigestsList.Column1", resourceCulture);
            }
        }
        internal static string okiManageDigests_EditDeliveryButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.EditDeliveryButton.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_EditRulesButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.EditRulesButton.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_okButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.okButton.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_ReleaseDigestButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.ReleaseDigestButton.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_RemoveDigestButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.RemoveDigestButton.Caption", resourceCulture);
            }
        }
        internal static string okiManageDigests_StatisticsButton_Caption {
            get {
                return ResourceManager.GetString("okiManageDigests.StatisticsButton.Caption", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_addEmailsButton_Caption {
            get {
                return ResourceManager.GetString("okiPropertiesForm.addEmailsButton.Caption", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_cancelButton_Caption {
            get {
                return ResourceManager.GetString("okiPropertiesForm.cancelButton.Caption", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_Caption {
            get {
                return ResourceManager.GetString("okiPropertiesForm.Caption", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_Caption_Custom {
            get {
                return ResourceManager.GetString("okiPropertiesForm.Caption.Custom", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_CaptionLabel_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.CaptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DaysListBox_Item1 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DaysListBox.Item1", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DaysListBox_Item2 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DaysListBox.Item2", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DaysListBox_Item3 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DaysListBox.Item3", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DaysListBox_Item4 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DaysListBox.Item4", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DaysListBox_Item5 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DaysListBox.Item5", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DaysListBox_Item6 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DaysListBox.Item6", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DaysListBox_Item7 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DaysListBox.Item7", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_DescriptionLabel_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.DescriptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_GivenTextRadioButton_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.GivenTextRadioButton.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_label1_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.label1.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_label2_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.label2.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_label4_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.label4.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_okButton_Caption {
            get {
                return ResourceManager.GetString("okiPropertiesForm.okButton.Caption", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_richTextBox1_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.richTextBox1.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_SpecificTimeRadioButton_Text {
            get {
                return ResourceManager.GetString("okiPropertiesForm.SpecificTimeRadioButton.Text", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item1 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item1", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item10 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item10", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item11 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item11", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item12 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item12", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item13 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item13", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item14 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item14", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item15 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item15", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item16 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item16", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item17 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item17", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item18 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item18", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item19 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item19", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item2 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item2", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item20 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item20", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item21 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item21", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item22 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item22", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item23 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item23", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item3 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item3", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item4 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item4", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item5 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item5", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item6 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item6", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item7 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item7", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item8 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item8", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeCombobox_Item9 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeCombobox.Item9", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item1 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item1", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item10 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item10", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item11 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item11", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item12 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item12", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item13 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item13", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item14 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item14", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item15 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item15", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item16 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item16", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item17 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item17", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item18 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item18", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item19 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item19", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item2 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item2", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item20 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item20", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item21 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item21", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item22 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item22", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item23 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item23", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item24 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item24", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item25 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item25", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item26 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item26", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item27 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item27", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item28 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item28", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item29 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item29", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item3 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item3", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item30 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item30", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item4 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item4", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item5 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item5", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item6 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item6", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item7 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item7", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item8 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item8", resourceCulture);
            }
        }
        internal static string okiPropertiesForm_TimeListBox_Item9 {
            get {
                return ResourceManager.GetString("okiPropertiesForm.TimeListBox.Item9", resourceCulture);
            }
        }
        internal static string okiRuleProperties_cancelButton_Caption {
            get {
                return ResourceManager.GetString("okiRuleProperties.cancelButton.Caption", resourceCulture);
            }
        }
        internal static string okiRuleProperties_Caption {
            get {
                return ResourceManager.GetString("okiRuleProperties.Caption", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item1 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item1", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item10 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item10", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item2 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item2", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item3 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item3", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item4 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item4", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item5 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item5", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item6 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item6", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item7 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item7", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item8 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item8", resourceCulture);
            }
        }
        internal static string okiRuleProperties_CriteriaCombobox_Item9 {
            get {
                return ResourceManager.GetString("okiRuleProperties.CriteriaCombobox.Item9", resourceCulture);
            }
        }
        internal static string okiRuleProperties_label1_Text {
            get {
                return ResourceManager.GetString("okiRuleProperties.label1.Text", resourceCulture);
            }
        }
        internal static string okiRuleProperties_label2_Text {
            get {
                return ResourceManager.GetString("okiRuleProperties.label2.Text", resourceCulture);
            }
        }
        internal static string okiRuleProperties_label3_Text {
            get {
                return ResourceManager.GetString("okiRuleProperties.label3.Text", resourceCulture);
            }
        }
        internal static string okiRuleProperties_okButton_Caption {
            get {
                return ResourceManager.GetString("okiRuleProperties.okButton.Caption", resourceCulture);
            }
        }
        internal static string okiRuleProperties_OperatorCombobox_Item1 {
            get {
                return ResourceManager.GetString("okiRuleProperties.OperatorCombobox.Item1", resourceCulture);
            }
        }
        internal static string okiRuleProperties_OperatorCombobox_Item1_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.OperatorCombobox.Item1.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_OperatorCombobox_Item2 {
            get {
                return ResourceManager.GetString("okiRuleProperties.OperatorCombobox.Item2", resourceCulture);
            }
        }
        internal static string okiRuleProperties_OperatorCombobox_Item2_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.OperatorCombobox.Item2.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_OperatorCombobox_Item3_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.OperatorCombobox.Item3.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_ValueCombobox_Item1_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.ValueCombobox.Item1.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_ValueCombobox_Item2_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.ValueCombobox.Item2.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_ValueCombobox_Item3_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.ValueCombobox.Item3.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_ValueCombobox_Item4_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.ValueCombobox.Item4.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_ValueCombobox_Item5_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.ValueCombobox.Item5.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_ValueCombobox_Item6_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.ValueCombobox.Item6.Custom", resourceCulture);
            }
        }
        internal static string okiRuleProperties_ValueCombobox_Item7_Custom {
            get {
                return ResourceManager.GetString("okiRuleProperties.ValueCombobox.Item7.Custom", resourceCulture);
            }
        }
        internal static string okiRulesForm_button4_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.button4.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_button5_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.button5.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_cancelButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.cancelButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_CaptionLabel_Text {
            get {
                return ResourceManager.GetString("okiRulesForm.CaptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiRulesForm_DescriptionLabel_Text {
            get {
                return ResourceManager.GetString("okiRulesForm.DescriptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiRulesForm_exceptAddButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.exceptAddButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_exceptChangeButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.exceptChangeButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_exceptionsList_Column1 {
            get {
                return ResourceManager.GetString("okiRulesForm.exceptionsList.Column1", resourceCulture);
            }
        }
        internal static string okiRulesForm_exceptionsList_Column2 {
            get {
                return ResourceManager.GetString("okiRulesForm.exceptionsList.Column2", resourceCulture);
            }
        }
        internal static string okiRulesForm_exceptionsList_Column3 {
            get {
                return ResourceManager.GetString("okiRulesForm.exceptionsList.Column3", resourceCulture);
            }
        }
        internal static string okiRulesForm_exceptRemoveButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.exceptRemoveButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_groupBox1_Text {
            get {
                return ResourceManager.GetString("okiRulesForm.groupBox1.Text", resourceCulture);
            }
        }
        internal static string okiRulesForm_groupBox2_Text {
            get {
                return ResourceManager.GetString("okiRulesForm.groupBox2.Text", resourceCulture);
            }
        }
        internal static string okiRulesForm_okButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.okButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_ruleAddButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.ruleAddButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_ruleChangeButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.ruleChangeButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_ruleRemoveButton_Caption {
            get {
                return ResourceManager.GetString("okiRulesForm.ruleRemoveButton.Caption", resourceCulture);
            }
        }
        internal static string okiRulesForm_rulesList_Column1 {
            get {
                return ResourceManager.GetString("okiRulesForm.rulesList.Column1", resourceCulture);
            }
        }
        internal static string okiRulesForm_rulesList_Column2 {
            get {
                return ResourceManager.GetString("okiRulesForm.rulesList.Column2", resourceCulture);
            }
        }
        internal static string okiRulesForm_rulesList_Column3 {
            get {
                return ResourceManager.GetString("okiRulesForm.rulesList.Column3", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_Caption {
            get {
                return ResourceManager.GetString("okiStatisticsForm.Caption", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_CaptionLabel_Text {
            get {
                return ResourceManager.GetString("okiStatisticsForm.CaptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_DescriptionLabel_Text {
            get {
                return ResourceManager.GetString("okiStatisticsForm.DescriptionLabel.Text", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_OkButton_Caption {
            get {
                return ResourceManager.GetString("okiStatisticsForm.OkButton.Caption", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Column1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Column1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Column2 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Column2", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item1_SubItem1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item1.SubItem1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item2 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item2", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item2_SubItem1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item2.SubItem1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item3 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item3", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item3_SubItem1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item3.SubItem1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item4 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item4", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item4_SubItem1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item4.SubItem1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item5 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item5", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item5_SubItem1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item5.SubItem1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item6 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item6", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item6_SubItem1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item6.SubItem1", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item7 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item7", resourceCulture);
            }
        }
        internal static string okiStatisticsForm_StatisticsList_Item7_SubItem1 {
            get {
                return ResourceManager.GetString("okiStatisticsForm.StatisticsList.Item7.SubItem1", resourceCulture);
            }
        }
        internal static string okiToolbar_Caption {
            get {
                return ResourceManager.GetString("okiToolbar.Caption", resourceCulture);
            }
        }
        internal static string okiToolbar_okiBuyNowButton_Caption {
            get {
                return ResourceManager.GetString("okiToolbar.okiBuyNowButton.Caption", resourceCulture);
            }
        }
        internal static string okiToolbar_okiBuyNowButton_Tag {
            get {
                return ResourceManager.GetString("okiToolbar.okiBuyNowButton.Tag", resourceCulture);
            }
        }
        internal static string okiToolbar_okiCreateNewDigestButton_Caption {
            get {
                return ResourceManager.GetString("okiToolbar.okiCreateNewDigestButton.Caption", resourceCulture);
            }
        }
        internal static string okiToolbar_okiCreateNewDigestButton_Tag {
            get {
                return ResourceManager.GetString("okiToolbar.okiCreateNewDigestButton.Tag", resourceCulture);
            }
        }
        internal static string okiToolbar_okiCustomButton_Caption {
            get {
                return ResourceManager.GetString("okiToolbar.okiCustomButton.Caption", resourceCulture);
            }
        }
        internal static string okiToolbar_okiDigestsIssuesButton_Caption {
            get {
                return ResourceManager.GetString("okiToolbar.okiDigestsIssuesButton.Caption", resourceCulture);
            }
        }
        internal static string okiToolbar_okiManageDigestsButton_Caption {
            get {
                return ResourceManager.GetString("okiToolbar.okiManageDigestsButton.Caption", resourceCulture);
            }
        }
        internal static string okiToolbar_okiManageDigestsButton_Tag {
            get {
                return ResourceManager.GetString("okiToolbar.okiManageDigestsButton.Tag", resourceCulture);
            }
        }
        internal static string okiToolbar_okiMenu_Caption {
            get {
                return ResourceManager.GetString("okiToolbar.okiMenu.Caption", resourceCulture);
            }
        }
        internal static string okiToolbar_okiMenu_Tag {
            get {
                return ResourceManager.GetString("okiToolbar.okiMenu.Tag", resourceCulture);
            }
        }
    }
}
