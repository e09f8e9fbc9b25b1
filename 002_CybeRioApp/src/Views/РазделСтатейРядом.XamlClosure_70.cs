/*
 * Builds, in code, the control trees for parts of the РазделСтатейРядом view, returning a new tree
 * on each call. Every method wraps the incoming service provider in a context typed to that view.
 * It creates a root, sets properties and adds children from the top down, pushing each element
 * onto the context's parent stack while its own markup extensions run and popping it afterwards.
 * Bindings are built from property paths returned by helper methods, so they resolve against
 * whatever data context the finished tree receives. Build_12 does not build its item strip
 * directly: it hands Build_13 and Build_14 to deferred templates that an ItemsControl calls later,
 * once for its panel and once per item. Build_14's cell routes double-taps to the view instance
 * that owns the context.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views
{
    public partial class РазделСтатейРядом : UserControl
    {
        private partial class XamlClosure_70
        {
            /// <summary>
            /// Returns a right-aligned horizontal StackPanel holding a small coloured square
            /// followed by a caption. Every element is created fresh inside the call and nothing is
            /// kept between calls, so each caller owns its own tree.
            /// </summary>
            public static System.Object Build_11(
                System.IServiceProvider A_0
            )
            {
                // CreateContext wraps A_0 so that markup extensions can reach the supplied
                // services and the parent stack. The context is typed to РазделСтатейРядом, so its
                // RootObject is that view.
                CompiledAvaloniaXaml.XamlIlContext.Context<global::CybeRio.App.Views.РазделСтатейРядом> xamlIlContext = CreateContext(A_0);
                // The root is stored as IntermediateRoot before anything else is built, so
                // extensions that ask the context for the root during construction find this
                // panel.
                xamlIlContext.IntermediateRoot = new global::Avalonia.Controls.StackPanel();
                System.Object xamlIlRoot_Object_1 = xamlIlContext.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).BeginInit();
                // The cast back to StackPanel cannot fail, because the object was created as a
                // StackPanel two lines above.
                global::Avalonia.Controls.StackPanel xamlIlRoot_StackPanel_2 = (global::Avalonia.Controls.StackPanel)xamlIlRoot_Object_1;
                // The push is matched by the PopParent just before the final EndInit. An
                // unbalanced stack would give later extensions the wrong ancestor.
                xamlIlContext.PushParent(xamlIlRoot_StackPanel_2);
                // Horizontal orientation lays the square and the caption side by side in the order
                // they are added to Children.
                xamlIlRoot_StackPanel_2.Orientation = global::Avalonia.Layout.Orientation.Horizontal;
                // Width example: the 9-pixel square, 5 pixels of spacing and a caption capped at
                // 120 pixels give at most 134 pixels of content. The 4-pixel left and right
                // margins set below bring that to 142.
                xamlIlRoot_StackPanel_2.Spacing = (System.Double)5;
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_StackPanel_2).HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_StackPanel_2).Margin = new global::Avalonia.Thickness((System.Double)4, (System.Double)0, (System.Double)4, (System.Double)0);
                // Alias of the same panel, used only as the target handed to apku below.
                global::Avalonia.Controls.StackPanel xamlIlRoot_StackPanel3_2 = xamlIlRoot_StackPanel_2;
                // The tooltip binding reads the property path returned by aojt through an accessor
                // that listens for PropertyChanged, so the tip follows later changes to the source
                // value.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlInitValue_4 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aojt(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                // While ProvideValue runs, the extension reads the target property from the
                // context. It is cleared straight afterwards so the next extension does not pick
                // up a stale target.
                xamlIlContext.ProvideTargetProperty = (global::Avalonia.AttachedProperty<object>)global::Avalonia.Controls.ToolTip.TipProperty;
                global::Avalonia.Data.CompiledBinding xamlIlSetValue_1 = xamlInitValue_4.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                // The finished binding goes to apku together with the panel. The target recorded
                // for it just before was ToolTip.Tip.
                global::CompiledAvaloniaXaml.XamlDynamicSetters.apku(xamlIlRoot_StackPanel3_2, xamlIlSetValue_1);
                // Children of the root panel receive the square first and the caption second.
                global::Avalonia.Controls.Controls xamlIlRoot_Controls_2 = ((global::Avalonia.Controls.Panel)xamlIlRoot_StackPanel_2).Children;
                // The square is added to Children right after BeginInit and before any of its own
                // properties are set. Its properties are then applied while it is already in the
                // tree but still inside its init batch.
                global::Avalonia.Controls.Border xamlIlRoot_Border_1 = new global::Avalonia.Controls.Border();
                global::Avalonia.Controls.Border xamlIlRoot_Border_2 = xamlIlRoot_Border_1;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Border_1).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)xamlIlRoot_Controls_2).Add((global::Avalonia.Controls.Control)xamlIlRoot_Border_1);
                // The square becomes the current parent only for its own bindings and is popped
                // again before the caption is built.
                global::Avalonia.Controls.Border xamlIlRoot_Border2_2 = xamlIlRoot_Border_2;
                xamlIlContext.PushParent(xamlIlRoot_Border2_2);
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_Border2_2).Width = (System.Double)9;
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_Border2_2).Height = (System.Double)9;
                // A 9 by 9 box with 2-pixel corner radii on all four corners gives a small,
                // slightly rounded square.
                xamlIlRoot_Border2_2.CornerRadius = new global::Avalonia.CornerRadius((System.Double)2, (System.Double)2, (System.Double)2, (System.Double)2);
                global::Avalonia.Controls.Border xamlIlRoot_Border4_3 = xamlIlRoot_Border2_2;
                global::Avalonia.Controls.Border xamlIlRoot_Border3_2 = xamlIlRoot_Border2_2;
                // The Background brush comes from a binding rather than a fixed value, so the
                // square's colour changes whenever the bound source reports a change.
                global::Avalonia.StyledProperty<global::Avalonia.Media.IBrush> theProperty = global::Avalonia.Controls.Border.BackgroundProperty;
                // The path for the background binding comes from aojw. The target set on the next
                // line lets the extension know it is producing an IBrush value.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_6 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aojw(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = global::Avalonia.Controls.Border.BackgroundProperty;
                global::Avalonia.Data.CompiledBinding xamlBindValue_6 = xamlBindExtension_6.ProvideValue(xamlIlContext);
                // The target is cleared again, as after every ProvideValue call in these methods.
                xamlIlContext.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_Border4_3).Bind((global::Avalonia.AvaloniaProperty)theProperty, (global::Avalonia.Data.BindingBase)xamlBindValue_6);
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_Border3_2).VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                // The square is popped before its EndInit, so the parent stack is back to just the
                // root panel when the caption starts.
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Border2_2).EndInit();
                // Children is fetched again from the same panel, so the caption is appended after
                // the square.
                global::Avalonia.Controls.Controls xamlIlRoot_Controls3_2 = ((global::Avalonia.Controls.Panel)xamlIlRoot_StackPanel_2).Children;
                // The caption shows bound text, carries the style class шапка, and is clipped to a
                // maximum width.
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock_2 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock_3 = xamlIlRoot_TextBlock_2;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_TextBlock_2).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)xamlIlRoot_Controls3_2).Add((global::Avalonia.Controls.Control)xamlIlRoot_TextBlock_2);
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock4_2 = xamlIlRoot_TextBlock_3;
                // The caption is pushed as parent so that its text binding is provided with the
                // TextBlock as its nearest ancestor.
                xamlIlContext.PushParent(xamlIlRoot_TextBlock4_2);
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock5_2 = xamlIlRoot_TextBlock4_2;
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock6_3 = xamlIlRoot_TextBlock4_2;
                global::Avalonia.StyledProperty<global::System.String> theProperty2 = global::Avalonia.Controls.TextBlock.TextProperty;
                // The caption text is read through the path from aojz, with the same
                // change-listening accessor used for the tooltip.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_14 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aojz(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Data.CompiledBinding xamlBindValue_14 = xamlBindExtension_14.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_TextBlock6_3).Bind((global::Avalonia.AvaloniaProperty)theProperty2, (global::Avalonia.Data.BindingBase)xamlBindValue_14);
                ((global::Avalonia.StyledElement)xamlIlRoot_TextBlock5_2).Classes.Add("шапка");
                // With MaxWidth 120 and CharacterEllipsis, any caption wider than 120 pixels is
                // cut at a character boundary and ends with an ellipsis instead of pushing the
                // panel wider.
                xamlIlRoot_TextBlock5_2.TextTrimming = global::Avalonia.Media.TextTrimming.CharacterEllipsis;
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_TextBlock5_2).MaxWidth = (System.Double)120;
                // The caption is popped before its EndInit, mirroring the square above.
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_TextBlock_2).EndInit();
                // This final pop balances the push of the root panel, leaving the context stack as
                // it was when the method started.
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).EndInit();
                // The root is returned as a plain object. The caller is expected to treat it as a
                // Control.
                return xamlIlRoot_Object_1;
            }
            
            /// <summary>
            /// Builds one row: a Border with a two-column Grid, a caption in the left column and an
            /// ItemsControl of cells in the right column. The method is unsafe because it passes
            /// the addresses of Build_13 and Build_14 as function pointers to the deferred
            /// templates.
            /// </summary>
            public static unsafe System.Object Build_12(
                System.IServiceProvider A_0
            )
            {
                // The context created here is also handed to both deferred templates, so later
                // calls to Build_13 and Build_14 start from it.
                CompiledAvaloniaXaml.XamlIlContext.Context<global::CybeRio.App.Views.РазделСтатейРядом> xamlIlContext = CreateContext(A_0);
                // The root Border gets the style class строкаПериода and 8 pixels of horizontal
                // padding before its Grid child is attached.
                xamlIlContext.IntermediateRoot = new global::Avalonia.Controls.Border();
                System.Object xamlIlRoot_Object_1 = xamlIlContext.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).BeginInit();
                global::Avalonia.Controls.Border xamlIlRoot_Border_1 = (global::Avalonia.Controls.Border)xamlIlRoot_Object_1;
                xamlIlContext.PushParent(xamlIlRoot_Border_1);
                global::Avalonia.Controls.Border xamlIlRoot_Border2_1 = xamlIlRoot_Border_1;
                ((global::Avalonia.StyledElement)xamlIlRoot_Border2_1).Classes.Add("строкаПериода");
                ((global::Avalonia.Controls.Decorator)xamlIlRoot_Border2_1).Padding = new global::Avalonia.Thickness((System.Double)8, (System.Double)0, (System.Double)8, (System.Double)0);
                global::Avalonia.Controls.Border xamlIlRoot_Border3_1 = xamlIlRoot_Border2_1;
                // The Grid is assigned as the Border's single Child right after BeginInit, so the
                // rest of the row is built inside the Border.
                global::Avalonia.Controls.Grid xamlIlRoot_Grid_1 = new global::Avalonia.Controls.Grid();
                global::Avalonia.Controls.Grid xamlIlRoot_Grid_2 = xamlIlRoot_Grid_1;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Grid_1).BeginInit();
                ((global::Avalonia.Controls.Decorator)xamlIlRoot_Border3_1).Child = (global::Avalonia.Controls.Control)xamlIlRoot_Grid_1;
                global::Avalonia.Controls.Grid xamlIlRoot_Grid2_1 = xamlIlRoot_Grid_2;
                xamlIlContext.PushParent(xamlIlRoot_Grid2_1);
                global::Avalonia.Controls.Grid xamlIlRoot_Grid3_1 = xamlIlRoot_Grid2_1;
                global::Avalonia.Controls.Grid xamlIlRoot_Grid4_1 = xamlIlRoot_Grid2_1;
                // The columns are a fixed 160-pixel column and a star column that takes the rest.
                // Example: a row 800 pixels wide loses 16 pixels to padding, leaving 784; the
                // cells column gets 784 − 160 = 624. Capacity 2 reserves room for exactly these
                // two definitions.
                global::Avalonia.Controls.ColumnDefinitions xamlInitValue_6 = new global::Avalonia.Controls.ColumnDefinitions();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)xamlInitValue_6).Capacity = (System.Int32)2;
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)xamlInitValue_6).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength((System.Double)160, global::Avalonia.Controls.GridUnitType.Pixel)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)xamlInitValue_6).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength((System.Double)1, global::Avalonia.Controls.GridUnitType.Star)));
                System.Object xamlSetValue_4 = xamlInitValue_6;
                ((global::Avalonia.Controls.Grid)xamlIlRoot_Grid4_1).ColumnDefinitions = (global::Avalonia.Controls.ColumnDefinitions)xamlSetValue_4;
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_Grid3_1).VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                // The caption TextBlock is added without a Grid.Column setting, so it stays in
                // column 0, the 160-pixel column.
                global::Avalonia.Controls.Controls xamlIlRoot_Controls_3 = ((global::Avalonia.Controls.Panel)xamlIlRoot_Grid3_1).Children;
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock_2 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock_3 = xamlIlRoot_TextBlock_2;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_TextBlock_2).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)xamlIlRoot_Controls_3).Add((global::Avalonia.Controls.Control)xamlIlRoot_TextBlock_2);
                // The caption is built from three inline runs added in display order: bound text,
                // a fixed spacer, then smaller, dimmer bound text.
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock2_1 = xamlIlRoot_TextBlock_3;
                xamlIlContext.PushParent(xamlIlRoot_TextBlock2_1);
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_TextBlock2_1).VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                // Ellipsis trimming applies to the combined text of all three runs once it no
                // longer fits the 160-pixel column.
                xamlIlRoot_TextBlock2_1.TextTrimming = global::Avalonia.Media.TextTrimming.CharacterEllipsis;
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock6_3 = xamlIlRoot_TextBlock2_1;
                global::Avalonia.Controls.Documents.InlineCollection xamlIlRoot_InlineCollection_1 = xamlIlRoot_TextBlock2_1.Inlines;
                // The first run is pushed as parent while its Text binding, whose path comes from
                // aofk, is provided.
                global::Avalonia.Controls.Documents.Run xamlIlRoot_Run_3 = new global::Avalonia.Controls.Documents.Run();
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Run_3).BeginInit();
                global::Avalonia.Controls.Documents.Run xamlIlRoot_Run_4 = xamlIlRoot_Run_3;
                xamlIlContext.PushParent(xamlIlRoot_Run_4);
                global::Avalonia.Controls.Documents.Run xamlIlRoot_Run2_2 = xamlIlRoot_Run_4;
                global::Avalonia.StyledProperty<global::System.String> theProperty3 = global::Avalonia.Controls.Documents.Run.TextProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_16 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aofk(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = global::Avalonia.Controls.Documents.Run.TextProperty;
                global::Avalonia.Data.CompiledBinding xamlBindValue_16 = xamlBindExtension_16.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_Run2_2).Bind((global::Avalonia.AvaloniaProperty)theProperty3, (global::Avalonia.Data.BindingBase)xamlBindValue_16);
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Run_3).EndInit();
                // Runs are appended to Inlines only after their EndInit, so each arrives fully set
                // up. The order of these Add calls is the order shown on screen.
                xamlIlRoot_InlineCollection_1.Add((global::Avalonia.Controls.Documents.Inline)xamlIlRoot_Run_3);
                global::Avalonia.Controls.Documents.InlineCollection xamlIlRoot_InlineCollection2_1 = xamlIlRoot_TextBlock6_3.Inlines;
                global::Avalonia.Controls.Documents.Run xamlIlRoot_Run5_1 = new global::Avalonia.Controls.Documents.Run();
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Run5_1).BeginInit();
                // A fixed two-space run separates the two bound pieces of text. It has no binding,
                // so it never changes.
                xamlIlRoot_Run5_1.Text = "  ";
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Run5_1).EndInit();
                xamlIlRoot_InlineCollection2_1.Add((global::Avalonia.Controls.Documents.Inline)xamlIlRoot_Run5_1);
                global::Avalonia.Controls.Documents.InlineCollection xamlIlRoot_InlineCollection3_1 = xamlIlRoot_TextBlock6_3.Inlines;
                // The third run has its Text bound through aofn and is given its own size and
                // colour below, set apart from the first run.
                global::Avalonia.Controls.Documents.Run xamlIlRoot_Run6_1 = new global::Avalonia.Controls.Documents.Run();
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Run6_1).BeginInit();
                global::Avalonia.Controls.Documents.Run xamlIlRoot_Run_5 = xamlIlRoot_Run6_1;
                xamlIlContext.PushParent(xamlIlRoot_Run_5);
                global::Avalonia.Controls.Documents.Run xamlIlRoot_Run7_1 = xamlIlRoot_Run_5;
                global::Avalonia.StyledProperty<global::System.String> theProperty4 = global::Avalonia.Controls.Documents.Run.TextProperty;
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_18 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aofn(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = global::Avalonia.Controls.Documents.Run.TextProperty;
                global::Avalonia.Data.CompiledBinding xamlBindValue_18 = xamlBindExtension_18.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_Run7_1).Bind((global::Avalonia.AvaloniaProperty)theProperty4, (global::Avalonia.Data.BindingBase)xamlBindValue_18);
                ((global::Avalonia.Controls.Documents.TextElement)xamlIlRoot_Run7_1).FontSize = (System.Double)11;
                global::Avalonia.AttachedProperty<global::Avalonia.Media.IBrush> theProperty5 = global::Avalonia.Controls.Documents.TextElement.ForegroundProperty;
                // The foreground is looked up by the resource key ТекстТусклый as a dynamic
                // resource. The run's colour therefore updates if that resource is replaced later,
                // and is not fixed at build time.
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension xamlIlProvidee_22 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension((System.Object)"ТекстТусклый");
                xamlIlContext.ProvideTargetProperty = global::Avalonia.Controls.Documents.TextElement.ForegroundProperty;
                global::Avalonia.Data.BindingBase xamlBindValue_19 = xamlIlProvidee_22.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_Run7_1).Bind((global::Avalonia.AvaloniaProperty)theProperty5, xamlBindValue_19);
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Run6_1).EndInit();
                // The styled run is added last, after its EndInit, completing the caption.
                xamlIlRoot_InlineCollection3_1.Add((global::Avalonia.Controls.Documents.Inline)xamlIlRoot_Run6_1);
                // Popping the TextBlock returns the parent stack to the Grid before the
                // ItemsControl is built.
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_TextBlock_2).EndInit();
                global::Avalonia.Controls.Controls xamlIlRoot_Controls2_1 = ((global::Avalonia.Controls.Panel)xamlIlRoot_Grid3_1).Children;
                // The ItemsControl is placed in column 1 by the SetColumn call below, so it fills
                // the star column to the right of the caption.
                global::Avalonia.Controls.ItemsControl xamlIlRoot_ItemsControl_1 = new global::Avalonia.Controls.ItemsControl();
                global::Avalonia.Controls.ItemsControl xamlIlRoot_ItemsControl_2 = xamlIlRoot_ItemsControl_1;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_ItemsControl_1).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)xamlIlRoot_Controls2_1).Add((global::Avalonia.Controls.Control)xamlIlRoot_ItemsControl_1);
                global::Avalonia.Controls.ItemsControl xamlIlRoot_ItemsControl2_1 = xamlIlRoot_ItemsControl_2;
                xamlIlContext.PushParent(xamlIlRoot_ItemsControl2_1);
                global::Avalonia.Controls.ItemsControl xamlIlRoot_ItemsControl3_1 = xamlIlRoot_ItemsControl2_1;
                global::Avalonia.Controls.ItemsControl xamlIlRoot_ItemsControl4_1 = xamlIlRoot_ItemsControl2_1;
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)xamlIlRoot_ItemsControl4_1, (System.Int32)1);
                global::Avalonia.Controls.ItemsControl xamlIlRoot_ItemsControl5_1 = xamlIlRoot_ItemsControl4_1;
                global::Avalonia.Controls.ItemsControl xamlIlRoot_ItemsControl6_1 = xamlIlRoot_ItemsControl4_1;
                global::Avalonia.StyledProperty<global::System.Collections.IEnumerable> theProperty6 = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
                // ItemsSource is bound through the path from aofs. The control rebuilds its cells
                // when that property is replaced, and it also tracks the collection itself when
                // the collection raises change notifications.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_20 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aofs(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = global::Avalonia.Controls.ItemsControl.ItemsSourceProperty;
                global::Avalonia.Data.CompiledBinding xamlBindValue_20 = xamlBindExtension_20.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_ItemsControl6_1).Bind((global::Avalonia.AvaloniaProperty)theProperty6, (global::Avalonia.Data.BindingBase)xamlBindValue_20);
                global::Avalonia.Markup.Xaml.Templates.ItemsPanelTemplate xamlInitValue_64 = new global::Avalonia.Markup.Xaml.Templates.ItemsPanelTemplate();
                // The panel is not built now. Build_13 is stored with the current context and runs
                // when the ItemsControl needs its panel, so each row gets its own UniformGrid.
                xamlInitValue_64.Content = (System.Object)global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)(&Build_13), xamlIlContext);
                ((global::Avalonia.Controls.ItemsControl)xamlIlRoot_ItemsControl3_1).ItemsPanel = (global::Avalonia.Controls.ITemplate<global::Avalonia.Controls.Panel>)xamlInitValue_64;
                // The item template declares КлеткаРядом as its DataType. Bindings inside Build_14
                // are compiled against that type, and each item is expected to be one.
                global::Avalonia.Markup.Xaml.Templates.DataTemplate xamlInitValue_65 = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                global::Avalonia.Markup.Xaml.Templates.DataTemplate xamlIlRoot_DataTemplate_1 = xamlInitValue_65;
                // The template is pushed as parent while its deferred content is created, so the
                // context captured for Build_14 has the template among its ancestors.
                xamlIlContext.PushParent(xamlIlRoot_DataTemplate_1);
                xamlInitValue_65.DataType = (System.Type)typeof(global::CybeRio.App.ViewModels.КлеткаРядом);
                // Build_14 is stored as the template content and runs once for each item shown,
                // producing one cell per КлеткаРядом.
                xamlInitValue_65.Content = (object)global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)(&Build_14), xamlIlContext);
                xamlIlContext.PopParent();
                // The template is assigned only after its DataType and Content are set, so the
                // ItemsControl never sees it half configured.
                xamlIlRoot_ItemsControl5_1.ItemTemplate = (global::Avalonia.Controls.Templates.IDataTemplate)xamlInitValue_65;
                // These pops unwind in reverse order of the pushes: ItemsControl, then Grid, then
                // the root Border. Each pop comes just before that element's EndInit.
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_ItemsControl_2).EndInit();
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Grid_1).EndInit();
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).EndInit();
                // The root Border is returned. The deferred templates inside it have not run yet
                // at this point.
                return xamlIlRoot_Object_1;
            }
            
            /// <summary>
            /// Builds the panel for the cell strip: a UniformGrid fixed to a single row.
            /// </summary>
            public static System.Object Build_13(
                System.IServiceProvider A_0
            )
            {
                CompiledAvaloniaXaml.XamlIlContext.Context<global::CybeRio.App.Views.РазделСтатейРядом> xamlIlContext = CreateContext(A_0);
                xamlIlContext.IntermediateRoot = new global::Avalonia.Controls.Primitives.UniformGrid();
                System.Object xamlIlRoot_Object_1 = xamlIlContext.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).BeginInit();
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_Object_1).SetValue(global::Avalonia.Controls.Primitives.UniformGrid.RowsProperty, (System.Int32)1, global::Avalonia.Data.BindingPriority.Template);
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).EndInit();
                // The panel is returned empty. The ItemsControl adds the generated cells to it.
                return xamlIlRoot_Object_1;
            }
            
            /// <summary>
            /// Builds one cell for a КлеткаРядом item: a 28-pixel-high Border that can be
            /// double-tapped to open it, shows a tooltip, and contains a numeric TextBlock.
            /// </summary>
            public static System.Object Build_14(
                System.IServiceProvider A_0
            )
            {
                // The context here comes from the service provider passed when the template runs,
                // so RootObject is still the РазделСтатейРядом view that owns the row.
                CompiledAvaloniaXaml.XamlIlContext.Context<global::CybeRio.App.Views.РазделСтатейРядом> xamlIlContext = CreateContext(A_0);
                xamlIlContext.IntermediateRoot = new global::Avalonia.Controls.Border();
                System.Object xamlIlRoot_Object_1 = xamlIlContext.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).BeginInit();
                global::Avalonia.Controls.Border xamlIlRoot_Border_1 = (global::Avalonia.Controls.Border)xamlIlRoot_Object_1;
                xamlIlContext.PushParent(xamlIlRoot_Border_1);
                global::Avalonia.Controls.Border xamlIlRoot_Border2_2 = xamlIlRoot_Border_1;
                global::Avalonia.Controls.Border xamlIlRoot_Border3_2 = xamlIlRoot_Border2_2;
                ((global::Avalonia.StyledElement)xamlIlRoot_Border3_2).Classes.Add("клетка");
                ((global::Avalonia.StyledElement)xamlIlRoot_Border3_2).Classes.Add("переход");
                ((global::Avalonia.Layout.Layoutable)xamlIlRoot_Border3_2).Height = (System.Double)28;
                global::Avalonia.Controls.Border xamlIlRoot_Border4_2 = xamlIlRoot_Border3_2;
                // A CompiledBindingExtension with no path binds to the data context itself, which
                // is the КлеткаРядом item. Together with apkv and the Tag target set on the next
                // line, this puts the item where code holding the Border can reach it.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlInitExtension_64 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension();
                xamlIlContext.ProvideTargetProperty = (global::Avalonia.StyledProperty<object>)global::Avalonia.Controls.Control.TagProperty;
                global::Avalonia.Data.CompiledBinding xamlInitValue_64 = xamlInitExtension_64.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.apkv(xamlIlRoot_Border4_2, xamlInitValue_64);
                ((global::Avalonia.Interactivity.Interactive)xamlIlRoot_Border3_2).AddHandler<global::Avalonia.Input.TappedEventArgs>(global::Avalonia.Input.InputElement.DoubleTappedEvent, new global::System.EventHandler<global::Avalonia.Input.TappedEventArgs>(xamlIlContext.RootObject.ОткрытьКлетку), global::Avalonia.Interactivity.RoutingStrategies.Direct | global::Avalonia.Interactivity.RoutingStrategies.Bubble, false);
                global::Avalonia.Controls.Border xamlIlRoot_Border5_1 = xamlIlRoot_Border3_2;
                // The cell tooltip is bound through aola and passed to apku in the same way as the
                // strip tooltip in Build_11.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_6 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aola(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = (global::Avalonia.AttachedProperty<object>)global::Avalonia.Controls.ToolTip.TipProperty;
                global::Avalonia.Data.CompiledBinding xamlBindValue_6 = xamlBindExtension_6.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.apku(xamlIlRoot_Border5_1, xamlBindValue_6);
                ((global::Avalonia.Input.InputElement)xamlIlRoot_Border3_2).Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand);
                global::Avalonia.Controls.Border xamlIlRoot_Border6_1 = xamlIlRoot_Border3_2;
                // The TextBlock becomes the Border's single Child and holds the cell's displayed
                // value.
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock_1 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock_2 = xamlIlRoot_TextBlock_1;
                ((System.ComponentModel.ISupportInitialize)xamlIlRoot_TextBlock_1).BeginInit();
                ((global::Avalonia.Controls.Decorator)xamlIlRoot_Border6_1).Child = (global::Avalonia.Controls.Control)xamlIlRoot_TextBlock_1;
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock2_1 = xamlIlRoot_TextBlock_2;
                xamlIlContext.PushParent(xamlIlRoot_TextBlock2_1);
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock3_1 = xamlIlRoot_TextBlock2_1;
                global::Avalonia.Controls.TextBlock xamlIlRoot_TextBlock4_1 = xamlIlRoot_TextBlock2_1;
                global::Avalonia.StyledProperty<global::System.String> theProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                // The cell text is read through the path from aofv. The style classes число and
                // сумма are added after the binding is attached.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_10 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aofv(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Data.CompiledBinding xamlBindValue_10 = xamlBindExtension_10.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                ((global::Avalonia.AvaloniaObject)xamlIlRoot_TextBlock4_1).Bind((global::Avalonia.AvaloniaProperty)theProperty, (global::Avalonia.Data.BindingBase)xamlBindValue_10);
                ((global::Avalonia.StyledElement)xamlIlRoot_TextBlock3_1).Classes.Add("число");
                ((global::Avalonia.StyledElement)xamlIlRoot_TextBlock3_1).Classes.Add("сумма");
                // The минус class is bound rather than set. Its value comes from the path returned
                // by aofy, and the target is recorded as the string class:минус because a style
                // class has no AvaloniaProperty to name.
                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension xamlBindExtension_11 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.aofy(), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                xamlIlContext.ProvideTargetProperty = "class:минус";
                global::Avalonia.Data.CompiledBinding xamlBindValue_11 = xamlBindExtension_11.ProvideValue(xamlIlContext);
                xamlIlContext.ProvideTargetProperty = null;
                global::Avalonia.Data.BindingBase xamlBindValue_12 = xamlBindValue_11;
                // BindClass adds минус to the TextBlock while the bound value is true and removes
                // it when it becomes false, letting styles restyle the cell as the value changes.
                global::Avalonia.StyledElementExtensions.BindClass((global::Avalonia.StyledElement)xamlIlRoot_TextBlock3_1, "минус", xamlBindValue_12, (object)null);
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_TextBlock_1).EndInit();
                // The pop balances the push of the root Border at the start of the method, after
                // the TextBlock's own pop and EndInit.
                xamlIlContext.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)xamlIlRoot_Object_1).EndInit();
                // The cell Border is returned to the template, which places it in the UniformGrid
                // for its item.
                return xamlIlRoot_Object_1;
            }
        }
    }
}
