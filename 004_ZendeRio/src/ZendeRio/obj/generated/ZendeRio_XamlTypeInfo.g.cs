#pragma warning disable 612, 618
#pragma warning disable 414   // Field is assigned but its value is never used
#pragma warning disable 219   // Variable is assigned but its value is never used
#pragma warning disable 0105  // Using directive appeared previously in this namespace
namespace ZendeRio.ZendeRio_XamlTypeInfo
{
    using global::System;
    using global::System.CodeDom.Compiler;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::Windows.Foundation;



    /// XamlTypeInfoProvider
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2509")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class XamlTypeInfoProvider
    {
        Dictionary<string, IXamlType> _xamlTypeCacheByName = new Dictionary<string, IXamlType>();

        Dictionary<global::System.Type, IXamlType> _xamlTypeCacheByType = new Dictionary<global::System.Type, IXamlType>();


        Dictionary<string, IXamlMember> _xamlMembers = new Dictionary<string, IXamlMember>();




        public IXamlType GetXamlTypeByType(global::System.Type type)
        {
            IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }
                int typeIndex = LookupTypeIndexByType(type);
                if(typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }
                XamlUserType userType = xamlType as XamlUserType;
                if(xamlType == null || (userType != null && userType.IsReturnTypeStub && !userType.IsLocalType))
                {
                    var otherXamlType = CheckOtherMetadataProvidersForType(type);
                    if (null != otherXamlType)
                    {
                        if (otherXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = otherXamlType;
                        }
                    }
                }
                if(xamlType != null)
                {                  
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
            return xamlType;
        }

        public IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }
                int typeIndex = LookupTypeIndexByName(typeName);
                if(typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }
                XamlUserType userType = xamlType as XamlUserType;
                if(xamlType == null || (userType != null && userType.IsReturnTypeStub && !userType.IsLocalType))
                {
                    var otherXamlType = CheckOtherMetadataProvidersForName(typeName);
                    if ( null != otherXamlType)
                    {
                        if(otherXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = otherXamlType;
                        }
                    }
                }
                if(xamlType != null)
                {                  
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
            return xamlType;
        }

        public IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
            {
                return null;
            }

            IXamlMember xamlMember;
            lock(_xamlMembers)
            {
                if(_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }
                xamlMember = CreateXamlMember(longMemberName);
                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }
            }
            return xamlMember;
        }

        string[] _typeNameTable = null;
        Type[] _typeTable = null;

        private void InitTypeTables()
        {
            _typeNameTable = new string[77];
            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.XamlControlsResources";
            _typeNameTable[1] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[2] = "Object";
            _typeNameTable[3] = "Boolean";
            _typeNameTable[4] = "ZendeRio.Converters.StringFormatConverter";
            _typeNameTable[5] = "ZendeRio.Converters.EqualityToBrushConverter";
            _typeNameTable[6] = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[7] = "ZendeRio.Converters.BooleanToVisibilityConverter";
            _typeNameTable[8] = "ZendeRio.Converters.TeleprompterHighlightBGConverter";
            _typeNameTable[9] = "ZendeRio.Converters.TeleprompterHighlightFGConverter";
            _typeNameTable[10] = "Microsoft.UI.Xaml.Thickness";
            _typeNameTable[11] = "System.ValueType";
            _typeNameTable[12] = "Double";
            _typeNameTable[13] = "Microsoft.UI.Xaml.Controls.NumberBox";
            _typeNameTable[14] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[15] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[16] = "Windows.Globalization.NumberFormatting.INumberFormatter2";
            _typeNameTable[17] = "String";
            _typeNameTable[18] = "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase";
            _typeNameTable[19] = "Microsoft.UI.Xaml.Media.SolidColorBrush";
            _typeNameTable[20] = "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode";
            _typeNameTable[21] = "System.Enum";
            _typeNameTable[22] = "Microsoft.UI.Xaml.TextReadingOrder";
            _typeNameTable[23] = "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode";
            _typeNameTable[24] = "Microsoft.UI.Xaml.Controls.Button";
            _typeNameTable[25] = "Microsoft.UI.Xaml.Controls.ComboBoxItem";
            _typeNameTable[26] = "ZendeRio.Controls.ManualOverlay";
            _typeNameTable[27] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[28] = "ZendeRio.Controls.ThemedForeground";
            _typeNameTable[29] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[30] = "ZendeRio.Controls.ScannerIcon";
            _typeNameTable[31] = "ZendeRio.Controls.ThemedImage";
            _typeNameTable[32] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[33] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[34] = "ZendeRio.MainWindow";
            _typeNameTable[35] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[36] = "Microsoft.UI.Xaml.Controls.MediaPlayerElement";
            _typeNameTable[37] = "ZendeRio.Converters.HexToBrushConverter";
            _typeNameTable[38] = "ZendeRio.Views.ActivationView";
            _typeNameTable[39] = "Microsoft.UI.Xaml.Controls.Page";
            _typeNameTable[40] = "ZendeRio.Application.ViewModels.ActivationViewModel";
            _typeNameTable[41] = "CommunityToolkit.Mvvm.ComponentModel.ObservableObject";
            _typeNameTable[42] = "ZendeRio.Converters.SearchFieldToDisplayConverter";
            _typeNameTable[43] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[44] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[45] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[46] = "ZendeRio.Views.DigitalLibraryBrowserView";
            _typeNameTable[47] = "ZendeRio.Application.ViewModels.DigitalLibraryBrowserViewModel";
            _typeNameTable[48] = "ZendeRio.Views.DigitalLibraryHubView";
            _typeNameTable[49] = "ZendeRio.Application.ViewModels.DigitalLibraryHubViewModel";
            _typeNameTable[50] = "ZendeRio.Views.InitialProfileView";
            _typeNameTable[51] = "ZendeRio.Application.ViewModels.InitialProfileViewModel";
            _typeNameTable[52] = "ZendeRio.Views.LibrariesSettingsView";
            _typeNameTable[53] = "ZendeRio.Application.ViewModels.LibrariesSettingsViewModel";
            _typeNameTable[54] = "ZendeRio.Converters.BooleanToVisibilityInverseConverter";
            _typeNameTable[55] = "ZendeRio.Converters.BoolToTextWrappingConverter";
            _typeNameTable[56] = "ZendeRio.Converters.BoolToScrollBarVisibilityConverter";
            _typeNameTable[57] = "ZendeRio.Converters.BoolToVerticalAlignmentConverter";
            _typeNameTable[58] = "ZendeRio.Converters.BoolToHorizontalAlignmentConverter";
            _typeNameTable[59] = "ZendeRio.Converters.BoolToScrollModeConverter";
            _typeNameTable[60] = "ZendeRio.Converters.BoolToThicknessConverter";
            _typeNameTable[61] = "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl";
            _typeNameTable[62] = "Windows.UI.Color";
            _typeNameTable[63] = "Microsoft.Graphics.Canvas.CanvasDevice";
            _typeNameTable[64] = "Single";
            _typeNameTable[65] = "Windows.Foundation.Size";
            _typeNameTable[66] = "Microsoft.UI.Xaml.Controls.ListViewItem";
            _typeNameTable[67] = "ZendeRio.Converters.ParagraphMarkedText";
            _typeNameTable[68] = "Int32";
            _typeNameTable[69] = "ZendeRio.Views.MainDashboardView";
            _typeNameTable[70] = "ZendeRio.Application.ViewModels.MainDashboardViewModel";
            _typeNameTable[71] = "ZendeRio.Converters.WizardStepVisibilityConverter";
            _typeNameTable[72] = "ZendeRio.Converters.EqualityToBooleanConverter";
            _typeNameTable[73] = "ZendeRio.Views.SettingsHubView";
            _typeNameTable[74] = "ZendeRio.Application.ViewModels.SettingsViewModel";
            _typeNameTable[75] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[76] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";



            _typeTable = new Type[77];
            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[2] = typeof(global::System.Object);
            _typeTable[3] = typeof(global::System.Boolean);
            _typeTable[4] = typeof(global::ZendeRio.Converters.StringFormatConverter);
            _typeTable[5] = typeof(global::ZendeRio.Converters.EqualityToBrushConverter);
            _typeTable[6] = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[7] = typeof(global::ZendeRio.Converters.BooleanToVisibilityConverter);
            _typeTable[8] = typeof(global::ZendeRio.Converters.TeleprompterHighlightBGConverter);
            _typeTable[9] = typeof(global::ZendeRio.Converters.TeleprompterHighlightFGConverter);
            _typeTable[10] = typeof(global::Microsoft.UI.Xaml.Thickness);
            _typeTable[11] = typeof(global::System.ValueType);
            _typeTable[12] = typeof(global::System.Double);
            _typeTable[13] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBox);
            _typeTable[14] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[15] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[16] = typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2);
            _typeTable[17] = typeof(global::System.String);
            _typeTable[18] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase);
            _typeTable[19] = typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush);
            _typeTable[20] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode);
            _typeTable[21] = typeof(global::System.Enum);
            _typeTable[22] = typeof(global::Microsoft.UI.Xaml.TextReadingOrder);
            _typeTable[23] = typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode);
            _typeTable[24] = typeof(global::Microsoft.UI.Xaml.Controls.Button);
            _typeTable[25] = typeof(global::Microsoft.UI.Xaml.Controls.ComboBoxItem);
            _typeTable[26] = typeof(global::ZendeRio.Controls.ManualOverlay);
            _typeTable[27] = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[28] = typeof(global::ZendeRio.Controls.ThemedForeground);
            _typeTable[29] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[30] = typeof(global::ZendeRio.Controls.ScannerIcon);
            _typeTable[31] = typeof(global::ZendeRio.Controls.ThemedImage);
            _typeTable[32] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[33] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[34] = typeof(global::ZendeRio.MainWindow);
            _typeTable[35] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[36] = typeof(global::Microsoft.UI.Xaml.Controls.MediaPlayerElement);
            _typeTable[37] = typeof(global::ZendeRio.Converters.HexToBrushConverter);
            _typeTable[38] = typeof(global::ZendeRio.Views.ActivationView);
            _typeTable[39] = typeof(global::Microsoft.UI.Xaml.Controls.Page);
            _typeTable[40] = typeof(global::ZendeRio.Application.ViewModels.ActivationViewModel);
            _typeTable[41] = typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject);
            _typeTable[42] = typeof(global::ZendeRio.Converters.SearchFieldToDisplayConverter);
            _typeTable[43] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[44] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[45] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[46] = typeof(global::ZendeRio.Views.DigitalLibraryBrowserView);
            _typeTable[47] = typeof(global::ZendeRio.Application.ViewModels.DigitalLibraryBrowserViewModel);
            _typeTable[48] = typeof(global::ZendeRio.Views.DigitalLibraryHubView);
            _typeTable[49] = typeof(global::ZendeRio.Application.ViewModels.DigitalLibraryHubViewModel);
            _typeTable[50] = typeof(global::ZendeRio.Views.InitialProfileView);
            _typeTable[51] = typeof(global::ZendeRio.Application.ViewModels.InitialProfileViewModel);
            _typeTable[52] = typeof(global::ZendeRio.Views.LibrariesSettingsView);
            _typeTable[53] = typeof(global::ZendeRio.Application.ViewModels.LibrariesSettingsViewModel);
            _typeTable[54] = typeof(global::ZendeRio.Converters.BooleanToVisibilityInverseConverter);
            _typeTable[55] = typeof(global::ZendeRio.Converters.BoolToTextWrappingConverter);
            _typeTable[56] = typeof(global::ZendeRio.Converters.BoolToScrollBarVisibilityConverter);
            _typeTable[57] = typeof(global::ZendeRio.Converters.BoolToVerticalAlignmentConverter);
            _typeTable[58] = typeof(global::ZendeRio.Converters.BoolToHorizontalAlignmentConverter);
            _typeTable[59] = typeof(global::ZendeRio.Converters.BoolToScrollModeConverter);
            _typeTable[60] = typeof(global::ZendeRio.Converters.BoolToThicknessConverter);
            _typeTable[61] = typeof(global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl);
            _typeTable[62] = typeof(global::Windows.UI.Color);
            _typeTable[63] = typeof(global::Microsoft.Graphics.Canvas.CanvasDevice);
            _typeTable[64] = typeof(global::System.Single);
            _typeTable[65] = typeof(global::Windows.Foundation.Size);
            _typeTable[66] = typeof(global::Microsoft.UI.Xaml.Controls.ListViewItem);
            _typeTable[67] = typeof(global::ZendeRio.Converters.ParagraphMarkedText);
            _typeTable[68] = typeof(global::System.Int32);
            _typeTable[69] = typeof(global::ZendeRio.Views.MainDashboardView);
            _typeTable[70] = typeof(global::ZendeRio.Application.ViewModels.MainDashboardViewModel);
            _typeTable[71] = typeof(global::ZendeRio.Converters.WizardStepVisibilityConverter);
            _typeTable[72] = typeof(global::ZendeRio.Converters.EqualityToBooleanConverter);
            _typeTable[73] = typeof(global::ZendeRio.Views.SettingsHubView);
            _typeTable[74] = typeof(global::ZendeRio.Application.ViewModels.SettingsViewModel);
            _typeTable[75] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[76] = typeof(global::System.Collections.Generic.IList<Microsoft.UI.Xaml.Controls.TreeViewNode>);

        }

        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(string.CompareOrdinal(_typeNameTable[i], typeName)==0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for(int i=0; i<_typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_0_XamlControlsResources() { return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); }
        private object Activate_4_StringFormatConverter() { return new global::ZendeRio.Converters.StringFormatConverter(); }
        private object Activate_5_EqualityToBrushConverter() { return new global::ZendeRio.Converters.EqualityToBrushConverter(); }
        private object Activate_7_BooleanToVisibilityConverter() { return new global::ZendeRio.Converters.BooleanToVisibilityConverter(); }
        private object Activate_8_TeleprompterHighlightBGConverter() { return new global::ZendeRio.Converters.TeleprompterHighlightBGConverter(); }
        private object Activate_9_TeleprompterHighlightFGConverter() { return new global::ZendeRio.Converters.TeleprompterHighlightFGConverter(); }
        private object Activate_13_NumberBox() { return new global::Microsoft.UI.Xaml.Controls.NumberBox(); }
        private object Activate_26_ManualOverlay() { return new global::ZendeRio.Controls.ManualOverlay(); }
        private object Activate_30_ScannerIcon() { return new global::ZendeRio.Controls.ScannerIcon(); }
        private object Activate_32_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }
        private object Activate_34_MainWindow() { return new global::ZendeRio.MainWindow(); }
        private object Activate_37_HexToBrushConverter() { return new global::ZendeRio.Converters.HexToBrushConverter(); }
        private object Activate_38_ActivationView() { return new global::ZendeRio.Views.ActivationView(); }
        private object Activate_42_SearchFieldToDisplayConverter() { return new global::ZendeRio.Converters.SearchFieldToDisplayConverter(); }
        private object Activate_43_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar(); }
        private object Activate_46_DigitalLibraryBrowserView() { return new global::ZendeRio.Views.DigitalLibraryBrowserView(); }
        private object Activate_48_DigitalLibraryHubView() { return new global::ZendeRio.Views.DigitalLibraryHubView(); }
        private object Activate_50_InitialProfileView() { return new global::ZendeRio.Views.InitialProfileView(); }
        private object Activate_52_LibrariesSettingsView() { return new global::ZendeRio.Views.LibrariesSettingsView(); }
        private object Activate_54_BooleanToVisibilityInverseConverter() { return new global::ZendeRio.Converters.BooleanToVisibilityInverseConverter(); }
        private object Activate_55_BoolToTextWrappingConverter() { return new global::ZendeRio.Converters.BoolToTextWrappingConverter(); }
        private object Activate_56_BoolToScrollBarVisibilityConverter() { return new global::ZendeRio.Converters.BoolToScrollBarVisibilityConverter(); }
        private object Activate_57_BoolToVerticalAlignmentConverter() { return new global::ZendeRio.Converters.BoolToVerticalAlignmentConverter(); }
        private object Activate_58_BoolToHorizontalAlignmentConverter() { return new global::ZendeRio.Converters.BoolToHorizontalAlignmentConverter(); }
        private object Activate_59_BoolToScrollModeConverter() { return new global::ZendeRio.Converters.BoolToScrollModeConverter(); }
        private object Activate_60_BoolToThicknessConverter() { return new global::ZendeRio.Converters.BoolToThicknessConverter(); }
        private object Activate_61_CanvasControl() { return new global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl(); }
        private object Activate_63_CanvasDevice() { return new global::Microsoft.Graphics.Canvas.CanvasDevice(); }
        private object Activate_69_MainDashboardView() { return new global::ZendeRio.Views.MainDashboardView(); }
        private object Activate_71_WizardStepVisibilityConverter() { return new global::ZendeRio.Converters.WizardStepVisibilityConverter(); }
        private object Activate_72_EqualityToBooleanConverter() { return new global::ZendeRio.Converters.EqualityToBooleanConverter(); }
        private object Activate_73_SettingsHubView() { return new global::ZendeRio.Views.SettingsHubView(); }
        private object Activate_75_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode(); }
        private void StaticInitializer_0_XamlControlsResources()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        }
        private void StaticInitializer_4_StringFormatConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.StringFormatConverter).TypeHandle);
        }
        private void StaticInitializer_5_EqualityToBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.EqualityToBrushConverter).TypeHandle);
        }
        private void StaticInitializer_7_BooleanToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BooleanToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_8_TeleprompterHighlightBGConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.TeleprompterHighlightBGConverter).TypeHandle);
        }
        private void StaticInitializer_9_TeleprompterHighlightFGConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.TeleprompterHighlightFGConverter).TypeHandle);
        }
        private void StaticInitializer_10_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }
        private void StaticInitializer_11_ValueType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }
        private void StaticInitializer_13_NumberBox()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBox).TypeHandle);
        }
        private void StaticInitializer_16_INumberFormatter2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2).TypeHandle);
        }
        private void StaticInitializer_20_NumberBoxSpinButtonPlacementMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode).TypeHandle);
        }
        private void StaticInitializer_21_Enum()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        }
        private void StaticInitializer_23_NumberBoxValidationMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode).TypeHandle);
        }
        private void StaticInitializer_26_ManualOverlay()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Controls.ManualOverlay).TypeHandle);
        }
        private void StaticInitializer_28_ThemedForeground()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Controls.ThemedForeground).TypeHandle);
        }
        private void StaticInitializer_30_ScannerIcon()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Controls.ScannerIcon).TypeHandle);
        }
        private void StaticInitializer_31_ThemedImage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Controls.ThemedImage).TypeHandle);
        }
        private void StaticInitializer_32_ProgressRing()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        }
        private void StaticInitializer_33_ProgressRingTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_34_MainWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.MainWindow).TypeHandle);
        }
        private void StaticInitializer_37_HexToBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.HexToBrushConverter).TypeHandle);
        }
        private void StaticInitializer_38_ActivationView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Views.ActivationView).TypeHandle);
        }
        private void StaticInitializer_40_ActivationViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Application.ViewModels.ActivationViewModel).TypeHandle);
        }
        private void StaticInitializer_41_ObservableObject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.ComponentModel.ObservableObject).TypeHandle);
        }
        private void StaticInitializer_42_SearchFieldToDisplayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.SearchFieldToDisplayConverter).TypeHandle);
        }
        private void StaticInitializer_43_ProgressBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        }
        private void StaticInitializer_45_ProgressBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_46_DigitalLibraryBrowserView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Views.DigitalLibraryBrowserView).TypeHandle);
        }
        private void StaticInitializer_47_DigitalLibraryBrowserViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Application.ViewModels.DigitalLibraryBrowserViewModel).TypeHandle);
        }
        private void StaticInitializer_48_DigitalLibraryHubView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Views.DigitalLibraryHubView).TypeHandle);
        }
        private void StaticInitializer_49_DigitalLibraryHubViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Application.ViewModels.DigitalLibraryHubViewModel).TypeHandle);
        }
        private void StaticInitializer_50_InitialProfileView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Views.InitialProfileView).TypeHandle);
        }
        private void StaticInitializer_51_InitialProfileViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Application.ViewModels.InitialProfileViewModel).TypeHandle);
        }
        private void StaticInitializer_52_LibrariesSettingsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Views.LibrariesSettingsView).TypeHandle);
        }
        private void StaticInitializer_53_LibrariesSettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Application.ViewModels.LibrariesSettingsViewModel).TypeHandle);
        }
        private void StaticInitializer_54_BooleanToVisibilityInverseConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BooleanToVisibilityInverseConverter).TypeHandle);
        }
        private void StaticInitializer_55_BoolToTextWrappingConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BoolToTextWrappingConverter).TypeHandle);
        }
        private void StaticInitializer_56_BoolToScrollBarVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BoolToScrollBarVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_57_BoolToVerticalAlignmentConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BoolToVerticalAlignmentConverter).TypeHandle);
        }
        private void StaticInitializer_58_BoolToHorizontalAlignmentConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BoolToHorizontalAlignmentConverter).TypeHandle);
        }
        private void StaticInitializer_59_BoolToScrollModeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BoolToScrollModeConverter).TypeHandle);
        }
        private void StaticInitializer_60_BoolToThicknessConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.BoolToThicknessConverter).TypeHandle);
        }
        private void StaticInitializer_61_CanvasControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl).TypeHandle);
        }
        private void StaticInitializer_62_Color()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        }
        private void StaticInitializer_63_CanvasDevice()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Graphics.Canvas.CanvasDevice).TypeHandle);
        }
        private void StaticInitializer_67_ParagraphMarkedText()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.ParagraphMarkedText).TypeHandle);
        }
        private void StaticInitializer_69_MainDashboardView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Views.MainDashboardView).TypeHandle);
        }
        private void StaticInitializer_70_MainDashboardViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Application.ViewModels.MainDashboardViewModel).TypeHandle);
        }
        private void StaticInitializer_71_WizardStepVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.WizardStepVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_72_EqualityToBooleanConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Converters.EqualityToBooleanConverter).TypeHandle);
        }
        private void StaticInitializer_73_SettingsHubView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Views.SettingsHubView).TypeHandle);
        }
        private void StaticInitializer_74_SettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ZendeRio.Application.ViewModels.SettingsViewModel).TypeHandle);
        }
        private void StaticInitializer_75_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }
        private void StaticInitializer_76_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }
        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
        {
            global::System.Collections.Generic.IDictionary<object, object> vect = (global::System.Collections.Generic.IDictionary<object, object>)instance;
             object arg0 = (object)key;
             object arg1 = (object)item;
            vect.Add(arg0, arg1);
        }
        private void VectorAdd_76_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<Microsoft.UI.Xaml.Controls.TreeViewNode> vectors = (global::System.Collections.Generic.ICollection<Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
             global::Microsoft.UI.Xaml.Controls.TreeViewNode arg0 = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            vectors.Add(arg0);
        }
        private IXamlType CreateXamlType(int typeIndex)
        {
            XamlSystemBaseType xamlType = null;
            XamlUserType userType;
            string typeName = _typeNameTable[typeIndex];
            Type type = _typeTable[typeIndex];

            switch (typeIndex)
            {
            case 0:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                userType.Activator = Activate_0_XamlControlsResources;
                userType.StaticInitializer = StaticInitializer_0_XamlControlsResources;
                userType.DictionaryAdd = MapAdd_0_XamlControlsResources;
                userType.AddMemberName("UseCompactResources");
                xamlType = userType;
                }
                break;
            case 1:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 2:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 3:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 4:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_4_StringFormatConverter;
                userType.StaticInitializer = StaticInitializer_4_StringFormatConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 5:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_5_EqualityToBrushConverter;
                userType.StaticInitializer = StaticInitializer_5_EqualityToBrushConverter;
                userType.AddMemberName("TrueBrush");
                userType.AddMemberName("FalseBrush");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 6:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 7:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_7_BooleanToVisibilityConverter;
                userType.StaticInitializer = StaticInitializer_7_BooleanToVisibilityConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 8:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_8_TeleprompterHighlightBGConverter;
                userType.StaticInitializer = StaticInitializer_8_TeleprompterHighlightBGConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 9:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_9_TeleprompterHighlightFGConverter;
                userType.StaticInitializer = StaticInitializer_9_TeleprompterHighlightFGConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 10:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                userType.StaticInitializer = StaticInitializer_10_Thickness;
                userType.AddMemberName("Left");
                userType.AddMemberName("Top");
                userType.AddMemberName("Right");
                userType.AddMemberName("Bottom");
                xamlType = userType;
                }
                break;
            case 11:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_11_ValueType;
                xamlType = userType;
                }
                break;
            case 12:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 13:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_13_NumberBox;
                userType.StaticInitializer = StaticInitializer_13_NumberBox;
                userType.AddMemberName("AcceptsExpression");
                userType.AddMemberName("Description");
                userType.AddMemberName("Header");
                userType.AddMemberName("HeaderTemplate");
                userType.AddMemberName("IsWrapEnabled");
                userType.AddMemberName("LargeChange");
                userType.AddMemberName("Maximum");
                userType.AddMemberName("Minimum");
                userType.AddMemberName("NumberFormatter");
                userType.AddMemberName("PlaceholderText");
                userType.AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                userType.AddMemberName("SelectionFlyout");
                userType.AddMemberName("SelectionHighlightColor");
                userType.AddMemberName("SmallChange");
                userType.AddMemberName("SpinButtonPlacementMode");
                userType.AddMemberName("Text");
                userType.AddMemberName("TextReadingOrder");
                userType.AddMemberName("ValidationMode");
                userType.AddMemberName("Value");
                xamlType = userType;
                }
                break;
            case 14:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 15:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 16:
                {
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_16_INumberFormatter2;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 17:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 18:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 19:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 20:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_20_NumberBoxSpinButtonPlacementMode;
                userType.AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
                userType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
                userType.AddEnumValue("Inline", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);
                xamlType = userType;
                }
                break;
            case 21:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                userType.StaticInitializer = StaticInitializer_21_Enum;
                xamlType = userType;
                }
                break;
            case 22:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 23:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                userType.StaticInitializer = StaticInitializer_23_NumberBoxValidationMode;
                userType.AddEnumValue("InvalidInputOverwritten", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
                userType.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);
                xamlType = userType;
                }
                break;
            case 24:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 25:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 26:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                userType.Activator = Activate_26_ManualOverlay;
                userType.StaticInitializer = StaticInitializer_26_ManualOverlay;
                userType.AddMemberName("IsOpen");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 27:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 28:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_28_ThemedForeground;
                userType.AddMemberName("InvertOnHilite");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 29:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 30:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                userType.Activator = Activate_30_ScannerIcon;
                userType.StaticInitializer = StaticInitializer_30_ScannerIcon;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 31:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_31_ThemedImage;
                userType.AddMemberName("IconName");
                userType.AddMemberName("NoHiliteSwap");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 32:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                userType.Activator = Activate_32_ProgressRing;
                userType.StaticInitializer = StaticInitializer_32_ProgressRing;
                userType.AddMemberName("IsActive");
                userType.AddMemberName("IsIndeterminate");
                userType.AddMemberName("Maximum");
                userType.AddMemberName("Minimum");
                userType.AddMemberName("TemplateSettings");
                userType.AddMemberName("Value");
                xamlType = userType;
                }
                break;
            case 33:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_33_ProgressRingTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 34:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                userType.Activator = Activate_34_MainWindow;
                userType.StaticInitializer = StaticInitializer_34_MainWindow;
                userType.AddMemberName("TtsMediaElement");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 35:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 36:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 37:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_37_HexToBrushConverter;
                userType.StaticInitializer = StaticInitializer_37_HexToBrushConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 38:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_38_ActivationView;
                userType.StaticInitializer = StaticInitializer_38_ActivationView;
                userType.AddMemberName("ViewModel");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 39:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 40:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                userType.StaticInitializer = StaticInitializer_40_ActivationViewModel;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 41:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_41_ObservableObject;
                xamlType = userType;
                }
                break;
            case 42:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_42_SearchFieldToDisplayConverter;
                userType.StaticInitializer = StaticInitializer_42_SearchFieldToDisplayConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 43:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                userType.Activator = Activate_43_ProgressBar;
                userType.StaticInitializer = StaticInitializer_43_ProgressBar;
                userType.AddMemberName("IsIndeterminate");
                userType.AddMemberName("ShowError");
                userType.AddMemberName("ShowPaused");
                userType.AddMemberName("TemplateSettings");
                xamlType = userType;
                }
                break;
            case 44:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 45:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.StaticInitializer = StaticInitializer_45_ProgressBarTemplateSettings;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 46:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_46_DigitalLibraryBrowserView;
                userType.StaticInitializer = StaticInitializer_46_DigitalLibraryBrowserView;
                userType.AddMemberName("ViewModel");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 47:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                userType.StaticInitializer = StaticInitializer_47_DigitalLibraryBrowserViewModel;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 48:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_48_DigitalLibraryHubView;
                userType.StaticInitializer = StaticInitializer_48_DigitalLibraryHubView;
                userType.AddMemberName("ViewModel");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 49:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                userType.StaticInitializer = StaticInitializer_49_DigitalLibraryHubViewModel;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 50:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_50_InitialProfileView;
                userType.StaticInitializer = StaticInitializer_50_InitialProfileView;
                userType.AddMemberName("ViewModel");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 51:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                userType.StaticInitializer = StaticInitializer_51_InitialProfileViewModel;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 52:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_52_LibrariesSettingsView;
                userType.StaticInitializer = StaticInitializer_52_LibrariesSettingsView;
                userType.AddMemberName("ViewModel");
                userType.AddMemberName("ForgetSessionTooltip");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 53:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                userType.StaticInitializer = StaticInitializer_53_LibrariesSettingsViewModel;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 54:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_54_BooleanToVisibilityInverseConverter;
                userType.StaticInitializer = StaticInitializer_54_BooleanToVisibilityInverseConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 55:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_55_BoolToTextWrappingConverter;
                userType.StaticInitializer = StaticInitializer_55_BoolToTextWrappingConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 56:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_56_BoolToScrollBarVisibilityConverter;
                userType.StaticInitializer = StaticInitializer_56_BoolToScrollBarVisibilityConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 57:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_57_BoolToVerticalAlignmentConverter;
                userType.StaticInitializer = StaticInitializer_57_BoolToVerticalAlignmentConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 58:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_58_BoolToHorizontalAlignmentConverter;
                userType.StaticInitializer = StaticInitializer_58_BoolToHorizontalAlignmentConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 59:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_59_BoolToScrollModeConverter;
                userType.StaticInitializer = StaticInitializer_59_BoolToScrollModeConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 60:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_60_BoolToThicknessConverter;
                userType.StaticInitializer = StaticInitializer_60_BoolToThicknessConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 61:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                userType.Activator = Activate_61_CanvasControl;
                userType.StaticInitializer = StaticInitializer_61_CanvasControl;
                userType.AddMemberName("ClearColor");
                userType.AddMemberName("CustomDevice");
                userType.AddMemberName("Device");
                userType.AddMemberName("Dpi");
                userType.AddMemberName("DpiScale");
                userType.AddMemberName("ForceSoftwareRenderer");
                userType.AddMemberName("ReadyToDraw");
                userType.AddMemberName("Size");
                userType.AddMemberName("UseSharedDevice");
                xamlType = userType;
                }
                break;
            case 62:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                userType.StaticInitializer = StaticInitializer_62_Color;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 63:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_63_CanvasDevice;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 64:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 65:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 66:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 67:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.StaticInitializer = StaticInitializer_67_ParagraphMarkedText;
                userType.AddMemberName("Source");
                userType.AddMemberName("BookmarkOffsets");
                userType.AddMemberName("BookmarkVersion");
                userType.AddMemberName("IsBlockModeEnabled");
                userType.AddMemberName("WordsPerLine");
                userType.AddMemberName("LinesPerBlock");
                userType.AddMemberName("ActiveHighlightStart");
                userType.AddMemberName("ActiveHighlightLength");
                userType.AddMemberName("HighlightBackground");
                userType.AddMemberName("HighlightForeground");
                userType.AddMemberName("IsHighlightEnabled");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 68:
                {
                xamlType = new XamlSystemBaseType(typeName, type);
                }
                break;
            case 69:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_69_MainDashboardView;
                userType.StaticInitializer = StaticInitializer_69_MainDashboardView;
                userType.AddMemberName("ViewModel");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 70:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                userType.StaticInitializer = StaticInitializer_70_MainDashboardViewModel;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 71:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_71_WizardStepVisibilityConverter;
                userType.StaticInitializer = StaticInitializer_71_WizardStepVisibilityConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 72:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                userType.Activator = Activate_72_EqualityToBooleanConverter;
                userType.StaticInitializer = StaticInitializer_72_EqualityToBooleanConverter;
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 73:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                userType.Activator = Activate_73_SettingsHubView;
                userType.StaticInitializer = StaticInitializer_73_SettingsHubView;
                userType.AddMemberName("ViewModel");
                userType.SetIsLocalType();
                xamlType = userType;
                }
                break;
            case 74:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                userType.StaticInitializer = StaticInitializer_74_SettingsViewModel;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            case 75:
                {
                userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                userType.Activator = Activate_75_TreeViewNode;
                userType.StaticInitializer = StaticInitializer_75_TreeViewNode;
                userType.AddMemberName("Children");
                userType.AddMemberName("Content");
                userType.AddMemberName("Depth");
                userType.AddMemberName("HasChildren");
                userType.AddMemberName("HasUnrealizedChildren");
                userType.AddMemberName("IsExpanded");
                userType.AddMemberName("Parent");
                userType.SetIsBindable();
                xamlType = userType;
                }
                break;
            case 76:
                {
                userType = new XamlUserType(this, typeName, type, null);
                userType.StaticInitializer = StaticInitializer_76_IList;
                userType.CollectionAdd = VectorAdd_76_IList;
                userType.SetIsReturnTypeStub();
                xamlType = userType;
                }
                break;
            }
            return xamlType;
        }

        private global::System.Collections.Generic.List<IXamlMetadataProvider> _otherProviders;
        private global::System.Collections.Generic.List<IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    var providers = new global::System.Collections.Generic.List<IXamlMetadataProvider>();
                    IXamlMetadataProvider controlsProvider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    providers.Add(controlsProvider);
                    _otherProviders = providers;
                }
                return _otherProviders;
            }
        }

        private IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            IXamlType candidate = null;
            IXamlType fallback = null;
            foreach (IXamlMetadataProvider provider in OtherProviders)
            {
                candidate = provider.GetXamlType(typeName);
                if (candidate != null)
                {
                    if (candidate.IsConstructible)
                    {
                        return candidate;
                    }
                    fallback = candidate;
                }
            }
            return fallback;
        }

        private IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            IXamlType candidate = null;
            IXamlType fallback = null;
            foreach (IXamlMetadataProvider provider in OtherProviders)
            {
                candidate = provider.GetXamlType(type);
                if (candidate != null)
                {
                    if (candidate.IsConstructible)
                    {
                        return candidate;
                    }
                    fallback = candidate;
                }
            }
            return fallback;
        }


        private object get_0_XamlControlsResources_UseCompactResources(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources;
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (global::System.Boolean)Value;
        }
        private object get_1_EqualityToBrushConverter_TrueBrush(object instance)
        {
            return ((global::ZendeRio.Converters.EqualityToBrushConverter)instance).TrueBrush;
        }
        private void set_1_EqualityToBrushConverter_TrueBrush(object instance, object Value)
        {
            ((global::ZendeRio.Converters.EqualityToBrushConverter)instance).TrueBrush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_2_EqualityToBrushConverter_FalseBrush(object instance)
        {
            return ((global::ZendeRio.Converters.EqualityToBrushConverter)instance).FalseBrush;
        }
        private void set_2_EqualityToBrushConverter_FalseBrush(object instance, object Value)
        {
            ((global::ZendeRio.Converters.EqualityToBrushConverter)instance).FalseBrush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private object get_3_Thickness_Left(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Left;
        }
        private void set_3_Thickness_Left(object instance, object Value)
        {
            var instanceT = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceT.Left = (global::System.Double)Value;
        }
        private object get_4_Thickness_Top(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Top;
        }
        private void set_4_Thickness_Top(object instance, object Value)
        {
            var instanceT = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceT.Top = (global::System.Double)Value;
        }
        private object get_5_Thickness_Right(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Right;
        }
        private void set_5_Thickness_Right(object instance, object Value)
        {
            var instanceT = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceT.Right = (global::System.Double)Value;
        }
        private object get_6_Thickness_Bottom(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Bottom;
        }
        private void set_6_Thickness_Bottom(object instance, object Value)
        {
            var instanceT = (global::Microsoft.UI.Xaml.Thickness)instance;
            instanceT.Bottom = (global::System.Double)Value;
        }
        private object get_7_NumberBox_AcceptsExpression(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression;
        }
        private void set_7_NumberBox_AcceptsExpression(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression = (global::System.Boolean)Value;
        }
        private object get_8_NumberBox_Description(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description;
        }
        private void set_8_NumberBox_Description(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description = (global::System.Object)Value;
        }
        private object get_9_NumberBox_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header;
        }
        private void set_9_NumberBox_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header = (global::System.Object)Value;
        }
        private object get_10_NumberBox_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate;
        }
        private void set_10_NumberBox_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_11_NumberBox_IsWrapEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled;
        }
        private void set_11_NumberBox_IsWrapEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled = (global::System.Boolean)Value;
        }
        private object get_12_NumberBox_LargeChange(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange;
        }
        private void set_12_NumberBox_LargeChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange = (global::System.Double)Value;
        }
        private object get_13_NumberBox_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum;
        }
        private void set_13_NumberBox_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum = (global::System.Double)Value;
        }
        private object get_14_NumberBox_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum;
        }
        private void set_14_NumberBox_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum = (global::System.Double)Value;
        }
        private object get_15_NumberBox_NumberFormatter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter;
        }
        private void set_15_NumberBox_NumberFormatter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter = (global::Windows.Globalization.NumberFormatting.INumberFormatter2)Value;
        }
        private object get_16_NumberBox_PlaceholderText(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText;
        }
        private void set_16_NumberBox_PlaceholderText(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText = (global::System.String)Value;
        }
        private object get_17_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus;
        }
        private void set_17_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus = (global::System.Boolean)Value;
        }
        private object get_18_NumberBox_SelectionFlyout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout;
        }
        private void set_18_NumberBox_SelectionFlyout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)Value;
        }
        private object get_19_NumberBox_SelectionHighlightColor(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor;
        }
        private void set_19_NumberBox_SelectionHighlightColor(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor = (global::Microsoft.UI.Xaml.Media.SolidColorBrush)Value;
        }
        private object get_20_NumberBox_SmallChange(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange;
        }
        private void set_20_NumberBox_SmallChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange = (global::System.Double)Value;
        }
        private object get_21_NumberBox_SpinButtonPlacementMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode;
        }
        private void set_21_NumberBox_SpinButtonPlacementMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode)Value;
        }
        private object get_22_NumberBox_Text(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text;
        }
        private void set_22_NumberBox_Text(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text = (global::System.String)Value;
        }
        private object get_23_NumberBox_TextReadingOrder(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder;
        }
        private void set_23_NumberBox_TextReadingOrder(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder = (global::Microsoft.UI.Xaml.TextReadingOrder)Value;
        }
        private object get_24_NumberBox_ValidationMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode;
        }
        private void set_24_NumberBox_ValidationMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode)Value;
        }
        private object get_25_NumberBox_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value;
        }
        private void set_25_NumberBox_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value = (global::System.Double)Value;
        }
        private object get_26_ManualOverlay_IsOpen(object instance)
        {
            return ((global::ZendeRio.Controls.ManualOverlay)instance).IsOpen;
        }
        private object get_27_ThemedForeground_InvertOnHilite(object instance)
        {
            return global::ZendeRio.Controls.ThemedForeground.GetInvertOnHilite((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_27_ThemedForeground_InvertOnHilite(object instance, object Value)
        {
            global::ZendeRio.Controls.ThemedForeground.SetInvertOnHilite((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Boolean)Value);
        }
        private object get_28_ThemedImage_IconName(object instance)
        {
            return global::ZendeRio.Controls.ThemedImage.GetIconName((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_28_ThemedImage_IconName(object instance, object Value)
        {
            global::ZendeRio.Controls.ThemedImage.SetIconName((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.String)Value);
        }
        private object get_29_ThemedImage_NoHiliteSwap(object instance)
        {
            return global::ZendeRio.Controls.ThemedImage.GetNoHiliteSwap((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_29_ThemedImage_NoHiliteSwap(object instance, object Value)
        {
            global::ZendeRio.Controls.ThemedImage.SetNoHiliteSwap((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Boolean)Value);
        }
        private object get_30_ProgressRing_IsActive(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
        }
        private void set_30_ProgressRing_IsActive(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (global::System.Boolean)Value;
        }
        private object get_31_ProgressRing_IsIndeterminate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
        }
        private void set_31_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (global::System.Boolean)Value;
        }
        private object get_32_ProgressRing_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
        }
        private void set_32_ProgressRing_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (global::System.Double)Value;
        }
        private object get_33_ProgressRing_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
        }
        private void set_33_ProgressRing_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (global::System.Double)Value;
        }
        private object get_34_ProgressRing_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
        }
        private object get_35_ProgressRing_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
        }
        private void set_35_ProgressRing_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (global::System.Double)Value;
        }
        private object get_36_MainWindow_TtsMediaElement(object instance)
        {
            return ((global::ZendeRio.MainWindow)instance).TtsMediaElement;
        }
        private object get_37_ActivationView_ViewModel(object instance)
        {
            return ((global::ZendeRio.Views.ActivationView)instance).ViewModel;
        }
        private object get_38_ProgressBar_IsIndeterminate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate;
        }
        private void set_38_ProgressBar_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate = (global::System.Boolean)Value;
        }
        private object get_39_ProgressBar_ShowError(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError;
        }
        private void set_39_ProgressBar_ShowError(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError = (global::System.Boolean)Value;
        }
        private object get_40_ProgressBar_ShowPaused(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused;
        }
        private void set_40_ProgressBar_ShowPaused(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused = (global::System.Boolean)Value;
        }
        private object get_41_ProgressBar_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).TemplateSettings;
        }
        private object get_42_DigitalLibraryBrowserView_ViewModel(object instance)
        {
            return ((global::ZendeRio.Views.DigitalLibraryBrowserView)instance).ViewModel;
        }
        private object get_43_DigitalLibraryHubView_ViewModel(object instance)
        {
            return ((global::ZendeRio.Views.DigitalLibraryHubView)instance).ViewModel;
        }
        private object get_44_InitialProfileView_ViewModel(object instance)
        {
            return ((global::ZendeRio.Views.InitialProfileView)instance).ViewModel;
        }
        private object get_45_LibrariesSettingsView_ViewModel(object instance)
        {
            return ((global::ZendeRio.Views.LibrariesSettingsView)instance).ViewModel;
        }
        private object get_46_LibrariesSettingsView_ForgetSessionTooltip(object instance)
        {
            return ((global::ZendeRio.Views.LibrariesSettingsView)instance).ForgetSessionTooltip;
        }
        private object get_47_CanvasControl_ClearColor(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ClearColor;
        }
        private void set_47_CanvasControl_ClearColor(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ClearColor = (global::Windows.UI.Color)Value;
        }
        private object get_48_CanvasControl_CustomDevice(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).CustomDevice;
        }
        private void set_48_CanvasControl_CustomDevice(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).CustomDevice = (global::Microsoft.Graphics.Canvas.CanvasDevice)Value;
        }
        private object get_49_CanvasControl_Device(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).Device;
        }
        private object get_50_CanvasControl_Dpi(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).Dpi;
        }
        private object get_51_CanvasControl_DpiScale(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).DpiScale;
        }
        private void set_51_CanvasControl_DpiScale(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).DpiScale = (global::System.Single)Value;
        }
        private object get_52_CanvasControl_ForceSoftwareRenderer(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ForceSoftwareRenderer;
        }
        private void set_52_CanvasControl_ForceSoftwareRenderer(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ForceSoftwareRenderer = (global::System.Boolean)Value;
        }
        private object get_53_CanvasControl_ReadyToDraw(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).ReadyToDraw;
        }
        private object get_54_CanvasControl_Size(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).Size;
        }
        private object get_55_CanvasControl_UseSharedDevice(object instance)
        {
            return ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).UseSharedDevice;
        }
        private void set_55_CanvasControl_UseSharedDevice(object instance, object Value)
        {
            ((global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl)instance).UseSharedDevice = (global::System.Boolean)Value;
        }
        private object get_56_ParagraphMarkedText_Source(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetSource((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_56_ParagraphMarkedText_Source(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetSource((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.String)Value);
        }
        private object get_57_ParagraphMarkedText_BookmarkOffsets(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetBookmarkOffsets((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_57_ParagraphMarkedText_BookmarkOffsets(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetBookmarkOffsets((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.String)Value);
        }
        private object get_58_ParagraphMarkedText_BookmarkVersion(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetBookmarkVersion((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_58_ParagraphMarkedText_BookmarkVersion(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetBookmarkVersion((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Int32)Value);
        }
        private object get_59_ParagraphMarkedText_IsBlockModeEnabled(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetIsBlockModeEnabled((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_59_ParagraphMarkedText_IsBlockModeEnabled(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetIsBlockModeEnabled((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Boolean)Value);
        }
        private object get_60_ParagraphMarkedText_WordsPerLine(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetWordsPerLine((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_60_ParagraphMarkedText_WordsPerLine(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetWordsPerLine((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Int32)Value);
        }
        private object get_61_ParagraphMarkedText_LinesPerBlock(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetLinesPerBlock((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_61_ParagraphMarkedText_LinesPerBlock(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetLinesPerBlock((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Int32)Value);
        }
        private object get_62_ParagraphMarkedText_ActiveHighlightStart(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetActiveHighlightStart((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_62_ParagraphMarkedText_ActiveHighlightStart(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetActiveHighlightStart((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Int32)Value);
        }
        private object get_63_ParagraphMarkedText_ActiveHighlightLength(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetActiveHighlightLength((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_63_ParagraphMarkedText_ActiveHighlightLength(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetActiveHighlightLength((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Int32)Value);
        }
        private object get_64_ParagraphMarkedText_HighlightBackground(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetHighlightBackground((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_64_ParagraphMarkedText_HighlightBackground(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetHighlightBackground((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.String)Value);
        }
        private object get_65_ParagraphMarkedText_HighlightForeground(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetHighlightForeground((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_65_ParagraphMarkedText_HighlightForeground(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetHighlightForeground((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.String)Value);
        }
        private object get_66_ParagraphMarkedText_IsHighlightEnabled(object instance)
        {
            return global::ZendeRio.Converters.ParagraphMarkedText.GetIsHighlightEnabled((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }
        private void set_66_ParagraphMarkedText_IsHighlightEnabled(object instance, object Value)
        {
            global::ZendeRio.Converters.ParagraphMarkedText.SetIsHighlightEnabled((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::System.Boolean)Value);
        }
        private object get_67_MainDashboardView_ViewModel(object instance)
        {
            return ((global::ZendeRio.Views.MainDashboardView)instance).ViewModel;
        }
        private object get_68_SettingsHubView_ViewModel(object instance)
        {
            return ((global::ZendeRio.Views.SettingsHubView)instance).ViewModel;
        }
        private object get_69_TreeViewNode_Children(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
        }
        private object get_70_TreeViewNode_Content(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content;
        }
        private void set_70_TreeViewNode_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = (global::System.Object)Value;
        }
        private object get_71_TreeViewNode_Depth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth;
        }
        private object get_72_TreeViewNode_HasChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
        }
        private object get_73_TreeViewNode_HasUnrealizedChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
        }
        private void set_73_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (global::System.Boolean)Value;
        }
        private object get_74_TreeViewNode_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
        }
        private void set_74_TreeViewNode_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (global::System.Boolean)Value;
        }
        private object get_75_TreeViewNode_Parent(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent;
        }

        private IXamlMember CreateXamlMember(string longMemberName)
        {
            XamlMember xamlMember = null;
            switch (longMemberName)
            {
            case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                {
                xamlMember = new XamlMember(this, "UseCompactResources", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                xamlMember.Getter = get_0_XamlControlsResources_UseCompactResources;
                xamlMember.Setter = set_0_XamlControlsResources_UseCompactResources;
                }
                break;
            case "ZendeRio.Converters.EqualityToBrushConverter.TrueBrush":
                {
                xamlMember = new XamlMember(this, "TrueBrush", "Microsoft.UI.Xaml.Media.Brush");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.EqualityToBrushConverter");
                xamlMember.Getter = get_1_EqualityToBrushConverter_TrueBrush;
                xamlMember.Setter = set_1_EqualityToBrushConverter_TrueBrush;
                }
                break;
            case "ZendeRio.Converters.EqualityToBrushConverter.FalseBrush":
                {
                xamlMember = new XamlMember(this, "FalseBrush", "Microsoft.UI.Xaml.Media.Brush");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.EqualityToBrushConverter");
                xamlMember.Getter = get_2_EqualityToBrushConverter_FalseBrush;
                xamlMember.Setter = set_2_EqualityToBrushConverter_FalseBrush;
                }
                break;
            case "Microsoft.UI.Xaml.Thickness.Left":
                {
                xamlMember = new XamlMember(this, "Left", "Double");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                xamlMember.Getter = get_3_Thickness_Left;
                xamlMember.Setter = set_3_Thickness_Left;
                }
                break;
            case "Microsoft.UI.Xaml.Thickness.Top":
                {
                xamlMember = new XamlMember(this, "Top", "Double");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                xamlMember.Getter = get_4_Thickness_Top;
                xamlMember.Setter = set_4_Thickness_Top;
                }
                break;
            case "Microsoft.UI.Xaml.Thickness.Right":
                {
                xamlMember = new XamlMember(this, "Right", "Double");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                xamlMember.Getter = get_5_Thickness_Right;
                xamlMember.Setter = set_5_Thickness_Right;
                }
                break;
            case "Microsoft.UI.Xaml.Thickness.Bottom":
                {
                xamlMember = new XamlMember(this, "Bottom", "Double");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                xamlMember.Getter = get_6_Thickness_Bottom;
                xamlMember.Setter = set_6_Thickness_Bottom;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.AcceptsExpression":
                {
                xamlMember = new XamlMember(this, "AcceptsExpression", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_7_NumberBox_AcceptsExpression;
                xamlMember.Setter = set_7_NumberBox_AcceptsExpression;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Description":
                {
                xamlMember = new XamlMember(this, "Description", "Object");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_8_NumberBox_Description;
                xamlMember.Setter = set_8_NumberBox_Description;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Header":
                {
                xamlMember = new XamlMember(this, "Header", "Object");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_9_NumberBox_Header;
                xamlMember.Setter = set_9_NumberBox_Header;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.HeaderTemplate":
                {
                xamlMember = new XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_10_NumberBox_HeaderTemplate;
                xamlMember.Setter = set_10_NumberBox_HeaderTemplate;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.IsWrapEnabled":
                {
                xamlMember = new XamlMember(this, "IsWrapEnabled", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_11_NumberBox_IsWrapEnabled;
                xamlMember.Setter = set_11_NumberBox_IsWrapEnabled;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.LargeChange":
                {
                xamlMember = new XamlMember(this, "LargeChange", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_12_NumberBox_LargeChange;
                xamlMember.Setter = set_12_NumberBox_LargeChange;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Maximum":
                {
                xamlMember = new XamlMember(this, "Maximum", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_13_NumberBox_Maximum;
                xamlMember.Setter = set_13_NumberBox_Maximum;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Minimum":
                {
                xamlMember = new XamlMember(this, "Minimum", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_14_NumberBox_Minimum;
                xamlMember.Setter = set_14_NumberBox_Minimum;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.NumberFormatter":
                {
                xamlMember = new XamlMember(this, "NumberFormatter", "Windows.Globalization.NumberFormatting.INumberFormatter2");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_15_NumberBox_NumberFormatter;
                xamlMember.Setter = set_15_NumberBox_NumberFormatter;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.PlaceholderText":
                {
                xamlMember = new XamlMember(this, "PlaceholderText", "String");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_16_NumberBox_PlaceholderText;
                xamlMember.Setter = set_16_NumberBox_PlaceholderText;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.PreventKeyboardDisplayOnProgrammaticFocus":
                {
                xamlMember = new XamlMember(this, "PreventKeyboardDisplayOnProgrammaticFocus", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_17_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                xamlMember.Setter = set_17_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionFlyout":
                {
                xamlMember = new XamlMember(this, "SelectionFlyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_18_NumberBox_SelectionFlyout;
                xamlMember.Setter = set_18_NumberBox_SelectionFlyout;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionHighlightColor":
                {
                xamlMember = new XamlMember(this, "SelectionHighlightColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_19_NumberBox_SelectionHighlightColor;
                xamlMember.Setter = set_19_NumberBox_SelectionHighlightColor;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SmallChange":
                {
                xamlMember = new XamlMember(this, "SmallChange", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_20_NumberBox_SmallChange;
                xamlMember.Setter = set_20_NumberBox_SmallChange;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.SpinButtonPlacementMode":
                {
                xamlMember = new XamlMember(this, "SpinButtonPlacementMode", "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_21_NumberBox_SpinButtonPlacementMode;
                xamlMember.Setter = set_21_NumberBox_SpinButtonPlacementMode;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Text":
                {
                xamlMember = new XamlMember(this, "Text", "String");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_22_NumberBox_Text;
                xamlMember.Setter = set_22_NumberBox_Text;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.TextReadingOrder":
                {
                xamlMember = new XamlMember(this, "TextReadingOrder", "Microsoft.UI.Xaml.TextReadingOrder");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_23_NumberBox_TextReadingOrder;
                xamlMember.Setter = set_23_NumberBox_TextReadingOrder;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.ValidationMode":
                {
                xamlMember = new XamlMember(this, "ValidationMode", "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_24_NumberBox_ValidationMode;
                xamlMember.Setter = set_24_NumberBox_ValidationMode;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.NumberBox.Value":
                {
                xamlMember = new XamlMember(this, "Value", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                xamlMember.Getter = get_25_NumberBox_Value;
                xamlMember.Setter = set_25_NumberBox_Value;
                }
                break;
            case "ZendeRio.Controls.ManualOverlay.IsOpen":
                {
                xamlMember = new XamlMember(this, "IsOpen", "Boolean");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Controls.ManualOverlay");
                xamlMember.Getter = get_26_ManualOverlay_IsOpen;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Controls.ThemedForeground.InvertOnHilite":
                {
                xamlMember = new XamlMember(this, "InvertOnHilite", "Boolean");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Controls.ThemedForeground");
                xamlMember.Getter = get_27_ThemedForeground_InvertOnHilite;
                xamlMember.Setter = set_27_ThemedForeground_InvertOnHilite;
                }
                break;
            case "ZendeRio.Controls.ThemedImage.IconName":
                {
                xamlMember = new XamlMember(this, "IconName", "String");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Controls.ThemedImage");
                xamlMember.Getter = get_28_ThemedImage_IconName;
                xamlMember.Setter = set_28_ThemedImage_IconName;
                }
                break;
            case "ZendeRio.Controls.ThemedImage.NoHiliteSwap":
                {
                xamlMember = new XamlMember(this, "NoHiliteSwap", "Boolean");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Controls.ThemedImage");
                xamlMember.Getter = get_29_ThemedImage_NoHiliteSwap;
                xamlMember.Setter = set_29_ThemedImage_NoHiliteSwap;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                {
                xamlMember = new XamlMember(this, "IsActive", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                xamlMember.Getter = get_30_ProgressRing_IsActive;
                xamlMember.Setter = set_30_ProgressRing_IsActive;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                {
                xamlMember = new XamlMember(this, "IsIndeterminate", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                xamlMember.Getter = get_31_ProgressRing_IsIndeterminate;
                xamlMember.Setter = set_31_ProgressRing_IsIndeterminate;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                {
                xamlMember = new XamlMember(this, "Maximum", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                xamlMember.Getter = get_32_ProgressRing_Maximum;
                xamlMember.Setter = set_32_ProgressRing_Maximum;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                {
                xamlMember = new XamlMember(this, "Minimum", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                xamlMember.Getter = get_33_ProgressRing_Minimum;
                xamlMember.Setter = set_33_ProgressRing_Minimum;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                {
                xamlMember = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                xamlMember.Getter = get_34_ProgressRing_TemplateSettings;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                {
                xamlMember = new XamlMember(this, "Value", "Double");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                xamlMember.Getter = get_35_ProgressRing_Value;
                xamlMember.Setter = set_35_ProgressRing_Value;
                }
                break;
            case "ZendeRio.MainWindow.TtsMediaElement":
                {
                xamlMember = new XamlMember(this, "TtsMediaElement", "Microsoft.UI.Xaml.Controls.MediaPlayerElement");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.MainWindow");
                xamlMember.Getter = get_36_MainWindow_TtsMediaElement;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Views.ActivationView.ViewModel":
                {
                xamlMember = new XamlMember(this, "ViewModel", "ZendeRio.Application.ViewModels.ActivationViewModel");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.ActivationView");
                xamlMember.Getter = get_37_ActivationView_ViewModel;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                {
                xamlMember = new XamlMember(this, "IsIndeterminate", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember.Getter = get_38_ProgressBar_IsIndeterminate;
                xamlMember.Setter = set_38_ProgressBar_IsIndeterminate;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                {
                xamlMember = new XamlMember(this, "ShowError", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember.Getter = get_39_ProgressBar_ShowError;
                xamlMember.Setter = set_39_ProgressBar_ShowError;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                {
                xamlMember = new XamlMember(this, "ShowPaused", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember.Getter = get_40_ProgressBar_ShowPaused;
                xamlMember.Setter = set_40_ProgressBar_ShowPaused;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                {
                xamlMember = new XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                xamlMember.Getter = get_41_ProgressBar_TemplateSettings;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Views.DigitalLibraryBrowserView.ViewModel":
                {
                xamlMember = new XamlMember(this, "ViewModel", "ZendeRio.Application.ViewModels.DigitalLibraryBrowserViewModel");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.DigitalLibraryBrowserView");
                xamlMember.Getter = get_42_DigitalLibraryBrowserView_ViewModel;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Views.DigitalLibraryHubView.ViewModel":
                {
                xamlMember = new XamlMember(this, "ViewModel", "ZendeRio.Application.ViewModels.DigitalLibraryHubViewModel");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.DigitalLibraryHubView");
                xamlMember.Getter = get_43_DigitalLibraryHubView_ViewModel;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Views.InitialProfileView.ViewModel":
                {
                xamlMember = new XamlMember(this, "ViewModel", "ZendeRio.Application.ViewModels.InitialProfileViewModel");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.InitialProfileView");
                xamlMember.Getter = get_44_InitialProfileView_ViewModel;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Views.LibrariesSettingsView.ViewModel":
                {
                xamlMember = new XamlMember(this, "ViewModel", "ZendeRio.Application.ViewModels.LibrariesSettingsViewModel");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.LibrariesSettingsView");
                xamlMember.Getter = get_45_LibrariesSettingsView_ViewModel;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Views.LibrariesSettingsView.ForgetSessionTooltip":
                {
                xamlMember = new XamlMember(this, "ForgetSessionTooltip", "String");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.LibrariesSettingsView");
                xamlMember.Getter = get_46_LibrariesSettingsView_ForgetSessionTooltip;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.ClearColor":
                {
                xamlMember = new XamlMember(this, "ClearColor", "Windows.UI.Color");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_47_CanvasControl_ClearColor;
                xamlMember.Setter = set_47_CanvasControl_ClearColor;
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.CustomDevice":
                {
                xamlMember = new XamlMember(this, "CustomDevice", "Microsoft.Graphics.Canvas.CanvasDevice");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_48_CanvasControl_CustomDevice;
                xamlMember.Setter = set_48_CanvasControl_CustomDevice;
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.Device":
                {
                xamlMember = new XamlMember(this, "Device", "Microsoft.Graphics.Canvas.CanvasDevice");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_49_CanvasControl_Device;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.Dpi":
                {
                xamlMember = new XamlMember(this, "Dpi", "Single");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_50_CanvasControl_Dpi;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.DpiScale":
                {
                xamlMember = new XamlMember(this, "DpiScale", "Single");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_51_CanvasControl_DpiScale;
                xamlMember.Setter = set_51_CanvasControl_DpiScale;
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.ForceSoftwareRenderer":
                {
                xamlMember = new XamlMember(this, "ForceSoftwareRenderer", "Boolean");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_52_CanvasControl_ForceSoftwareRenderer;
                xamlMember.Setter = set_52_CanvasControl_ForceSoftwareRenderer;
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.ReadyToDraw":
                {
                xamlMember = new XamlMember(this, "ReadyToDraw", "Boolean");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_53_CanvasControl_ReadyToDraw;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.Size":
                {
                xamlMember = new XamlMember(this, "Size", "Windows.Foundation.Size");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_54_CanvasControl_Size;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl.UseSharedDevice":
                {
                xamlMember = new XamlMember(this, "UseSharedDevice", "Boolean");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl");
                xamlMember.Getter = get_55_CanvasControl_UseSharedDevice;
                xamlMember.Setter = set_55_CanvasControl_UseSharedDevice;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.Source":
                {
                xamlMember = new XamlMember(this, "Source", "String");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_56_ParagraphMarkedText_Source;
                xamlMember.Setter = set_56_ParagraphMarkedText_Source;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.BookmarkOffsets":
                {
                xamlMember = new XamlMember(this, "BookmarkOffsets", "String");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_57_ParagraphMarkedText_BookmarkOffsets;
                xamlMember.Setter = set_57_ParagraphMarkedText_BookmarkOffsets;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.BookmarkVersion":
                {
                xamlMember = new XamlMember(this, "BookmarkVersion", "Int32");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_58_ParagraphMarkedText_BookmarkVersion;
                xamlMember.Setter = set_58_ParagraphMarkedText_BookmarkVersion;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.IsBlockModeEnabled":
                {
                xamlMember = new XamlMember(this, "IsBlockModeEnabled", "Boolean");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_59_ParagraphMarkedText_IsBlockModeEnabled;
                xamlMember.Setter = set_59_ParagraphMarkedText_IsBlockModeEnabled;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.WordsPerLine":
                {
                xamlMember = new XamlMember(this, "WordsPerLine", "Int32");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_60_ParagraphMarkedText_WordsPerLine;
                xamlMember.Setter = set_60_ParagraphMarkedText_WordsPerLine;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.LinesPerBlock":
                {
                xamlMember = new XamlMember(this, "LinesPerBlock", "Int32");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_61_ParagraphMarkedText_LinesPerBlock;
                xamlMember.Setter = set_61_ParagraphMarkedText_LinesPerBlock;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.ActiveHighlightStart":
                {
                xamlMember = new XamlMember(this, "ActiveHighlightStart", "Int32");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_62_ParagraphMarkedText_ActiveHighlightStart;
                xamlMember.Setter = set_62_ParagraphMarkedText_ActiveHighlightStart;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.ActiveHighlightLength":
                {
                xamlMember = new XamlMember(this, "ActiveHighlightLength", "Int32");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_63_ParagraphMarkedText_ActiveHighlightLength;
                xamlMember.Setter = set_63_ParagraphMarkedText_ActiveHighlightLength;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.HighlightBackground":
                {
                xamlMember = new XamlMember(this, "HighlightBackground", "String");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_64_ParagraphMarkedText_HighlightBackground;
                xamlMember.Setter = set_64_ParagraphMarkedText_HighlightBackground;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.HighlightForeground":
                {
                xamlMember = new XamlMember(this, "HighlightForeground", "String");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_65_ParagraphMarkedText_HighlightForeground;
                xamlMember.Setter = set_65_ParagraphMarkedText_HighlightForeground;
                }
                break;
            case "ZendeRio.Converters.ParagraphMarkedText.IsHighlightEnabled":
                {
                xamlMember = new XamlMember(this, "IsHighlightEnabled", "Boolean");
                xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                xamlMember.SetIsAttachable();
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Converters.ParagraphMarkedText");
                xamlMember.Getter = get_66_ParagraphMarkedText_IsHighlightEnabled;
                xamlMember.Setter = set_66_ParagraphMarkedText_IsHighlightEnabled;
                }
                break;
            case "ZendeRio.Views.MainDashboardView.ViewModel":
                {
                xamlMember = new XamlMember(this, "ViewModel", "ZendeRio.Application.ViewModels.MainDashboardViewModel");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.MainDashboardView");
                xamlMember.Getter = get_67_MainDashboardView_ViewModel;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "ZendeRio.Views.SettingsHubView.ViewModel":
                {
                xamlMember = new XamlMember(this, "ViewModel", "ZendeRio.Application.ViewModels.SettingsViewModel");
                var targetType = (XamlUserType)GetXamlTypeByName("ZendeRio.Views.SettingsHubView");
                xamlMember.Getter = get_68_SettingsHubView_ViewModel;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                {
                xamlMember = new XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_69_TreeViewNode_Children;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                {
                xamlMember = new XamlMember(this, "Content", "Object");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_70_TreeViewNode_Content;
                xamlMember.Setter = set_70_TreeViewNode_Content;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                {
                xamlMember = new XamlMember(this, "Depth", "Int32");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_71_TreeViewNode_Depth;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                {
                xamlMember = new XamlMember(this, "HasChildren", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_72_TreeViewNode_HasChildren;
                xamlMember.SetIsReadOnly();
                }
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                {
                xamlMember = new XamlMember(this, "HasUnrealizedChildren", "Boolean");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_73_TreeViewNode_HasUnrealizedChildren;
                xamlMember.Setter = set_73_TreeViewNode_HasUnrealizedChildren;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                {
                xamlMember = new XamlMember(this, "IsExpanded", "Boolean");
                xamlMember.SetIsDependencyProperty();
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_74_TreeViewNode_IsExpanded;
                xamlMember.Setter = set_74_TreeViewNode_IsExpanded;
                }
                break;
            case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                {
                xamlMember = new XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                var targetType = (XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                xamlMember.Getter = get_75_TreeViewNode_Parent;
                xamlMember.SetIsReadOnly();
                }
                break;
            }
            return xamlMember;
        }
    }
}

#pragma warning restore 612, 618
