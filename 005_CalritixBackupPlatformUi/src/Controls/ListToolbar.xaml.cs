/*
 * Reusable list toolbar control whose public surface is made entirely of dependency properties, so
 * a hosting view configures it in XAML or through bindings. Eight command properties take ICommand
 * instances for the standard actions, and each has a matching Visibility property that decides
 * whether it shows. SearchText carries the search box text. Five numbered extra slots each combine
 * a command, an icon string, a tooltip and a visibility. The only behaviour written in code is the
 * key handler, which runs SearchCommand when it receives Enter. Every registered default applies
 * until the host sets a value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calritix.Backup.Platform.Ui.Controls;

public partial class ListToolbar : UserControl
{
    /// <summary>
    /// Registered with no metadata, so the default is null and the toolbar holds no add command
    /// until a host sets or binds one. The other seven command properties below work the same way.
    /// </summary>
    public static readonly DependencyProperty AddCommandProperty =
    DependencyProperty.Register(nameof(AddCommand), typeof(ICommand), typeof(ListToolbar));

    /// <summary>
    /// No selection check happens in this code; whether editing is possible is left entirely to the
    /// bound command.
    /// </summary>
    public static readonly DependencyProperty EditCommandProperty =
        DependencyProperty.Register(nameof(EditCommand), typeof(ICommand), typeof(ListToolbar));

    /// <summary>
    /// Delete has its own ShowDeleteButton, which defaults to Visible, so a host that must not
    /// offer deletion has to collapse it explicitly.
    /// </summary>
    public static readonly DependencyProperty DeleteCommandProperty =
        DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(ListToolbar));

    /// <summary>
    /// Activate and Deactivate are separate commands with separate visibilities, so a host can show
    /// either one alone, for example only Deactivate.
    /// </summary>
    public static readonly DependencyProperty ActivateCommandProperty =
        DependencyProperty.Register(nameof(ActivateCommand), typeof(ICommand), typeof(ListToolbar));

    public static readonly DependencyProperty DeactivateCommandProperty =
        DependencyProperty.Register(nameof(DeactivateCommand), typeof(ICommand), typeof(ListToolbar));

    /// <summary>
    /// Besides any binding use, this command is run from code by the key handler. The handler
    /// passes null to both CanExecute and Execute, so the bound command must accept a null
    /// parameter.
    /// </summary>
    public static readonly DependencyProperty SearchCommandProperty =
        DependencyProperty.Register(nameof(SearchCommand), typeof(ICommand), typeof(ListToolbar));

    /// <summary>
    /// Export and Refresh follow the same null-default pattern and have matching visibility
    /// properties.
    /// </summary>
    public static readonly DependencyProperty ExportCommandProperty =
        DependencyProperty.Register(nameof(ExportCommand), typeof(ICommand), typeof(ListToolbar));

    public static readonly DependencyProperty RefreshCommandProperty =
        DependencyProperty.Register(nameof(RefreshCommand), typeof(ICommand), typeof(ListToolbar));

    /// <summary>
    /// BindsTwoWayByDefault lets a host write a plain Binding to SearchText and still receive the
    /// typed text back in its view model without stating Mode=TwoWay. The default is an empty
    /// string rather than null.
    /// </summary>
    public static readonly DependencyProperty SearchTextProperty =
        DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(ListToolbar),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// Typed as Visibility rather than bool, so hosts pass Visible, Hidden or Collapsed directly.
    /// Add, Edit, Delete, Search, Export and Refresh all default to Visible.
    /// </summary>
    public static readonly DependencyProperty ShowAddButtonProperty =
        DependencyProperty.Register(nameof(ShowAddButton), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty ShowEditButtonProperty =
        DependencyProperty.Register(nameof(ShowEditButton), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Activate and Deactivate default to Collapsed, so they appear only when a host opts in. For
    /// example, a list that supports status changes sets both to Visible.
    /// </summary>
    public static readonly DependencyProperty ShowActivateButtonProperty =
        DependencyProperty.Register(nameof(ShowActivateButton), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));

    public static readonly DependencyProperty ShowDeactivateButtonProperty =
        DependencyProperty.Register(nameof(ShowDeactivateButton), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Defaults to Visible like Add and Edit, unlike the two status buttons.
    /// </summary>
    public static readonly DependencyProperty ShowDeleteButtonProperty =
        DependencyProperty.Register(nameof(ShowDeleteButton), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// A single Visibility value for the search area. Nothing in this code clears SearchText when
    /// the search area is collapsed.
    /// </summary>
    public static readonly DependencyProperty ShowSearchProperty =
        DependencyProperty.Register(nameof(ShowSearch), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty ShowExportButtonProperty =
        DependencyProperty.Register(nameof(ShowExportButton), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Visible));

    public static readonly DependencyProperty ShowRefreshButtonProperty =
        DependencyProperty.Register(nameof(ShowRefreshButton), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Typed as object with no metadata, so the default is null and any content, either an element
    /// or a data object, can be supplied.
    /// </summary>
    public static readonly DependencyProperty LeftExtraContentProperty =
        DependencyProperty.Register(nameof(LeftExtraContent), typeof(object), typeof(ListToolbar));

    /// <summary>
    /// Defaults to Collapsed independently of LeftExtraContent; nothing in this code switches it
    /// when content is set.
    /// </summary>
    public static readonly DependencyProperty ShowLeftExtraContentProperty =
        DependencyProperty.Register(nameof(ShowLeftExtraContent), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Extra slot 1 of 5. Its command, icon, tooltip and visibility are four independent properties
    /// that the code links only by their number. The command defaults to null and the two strings
    /// default to empty.
    /// </summary>
    public static readonly DependencyProperty ExtraCommand1Property =
        DependencyProperty.Register(nameof(ExtraCommand1), typeof(ICommand), typeof(ListToolbar));

    /// <summary>
    /// Icons and tooltips default to empty strings, not null, and are stored as given without being
    /// parsed or checked.
    /// </summary>
    public static readonly DependencyProperty ExtraIcon1Property =
        DependencyProperty.Register(nameof(ExtraIcon1), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ExtraTooltip1Property =
        DependencyProperty.Register(nameof(ExtraTooltip1), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Each ShowExtraNButton defaults to Collapsed, so a slot stays hidden until the host sets it,
    /// whether or not a command was given.
    /// </summary>
    public static readonly DependencyProperty ShowExtra1ButtonProperty =
        DependencyProperty.Register(nameof(ShowExtra1Button), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Slot 2 repeats the four-property pattern of slot 1 under its own keys.
    /// </summary>
    public static readonly DependencyProperty ExtraCommand2Property =
        DependencyProperty.Register(nameof(ExtraCommand2), typeof(ICommand), typeof(ListToolbar));

    public static readonly DependencyProperty ExtraIcon2Property =
        DependencyProperty.Register(nameof(ExtraIcon2), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ExtraTooltip2Property =
        DependencyProperty.Register(nameof(ExtraTooltip2), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ShowExtra2ButtonProperty =
        DependencyProperty.Register(nameof(ShowExtra2Button), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Slot 3 follows the same pattern, and its button is also Collapsed by default.
    /// </summary>
    public static readonly DependencyProperty ExtraCommand3Property =
        DependencyProperty.Register(nameof(ExtraCommand3), typeof(ICommand), typeof(ListToolbar));

    public static readonly DependencyProperty ExtraIcon3Property =
        DependencyProperty.Register(nameof(ExtraIcon3), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ExtraTooltip3Property =
        DependencyProperty.Register(nameof(ExtraTooltip3), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ShowExtra3ButtonProperty =
        DependencyProperty.Register(nameof(ShowExtra3Button), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Slot 4 follows the same pattern, with the same null and empty defaults.
    /// </summary>
    public static readonly DependencyProperty ExtraCommand4Property =
        DependencyProperty.Register(nameof(ExtraCommand4), typeof(ICommand), typeof(ListToolbar));

    public static readonly DependencyProperty ExtraIcon4Property =
        DependencyProperty.Register(nameof(ExtraIcon4), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ExtraTooltip4Property =
        DependencyProperty.Register(nameof(ExtraTooltip4), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ShowExtra4ButtonProperty =
        DependencyProperty.Register(nameof(ShowExtra4Button), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Slot 5 is the last extra slot; adding a sixth means registering four more properties and
    /// wrappers in the same way.
    /// </summary>
    public static readonly DependencyProperty ExtraCommand5Property =
        DependencyProperty.Register(nameof(ExtraCommand5), typeof(ICommand), typeof(ListToolbar));

    public static readonly DependencyProperty ExtraIcon5Property =
        DependencyProperty.Register(nameof(ExtraIcon5), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ExtraTooltip5Property =
        DependencyProperty.Register(nameof(ExtraTooltip5), typeof(string), typeof(ListToolbar),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ShowExtra5ButtonProperty =
        DependencyProperty.Register(nameof(ShowExtra5Button), typeof(Visibility), typeof(ListToolbar),
            new PropertyMetadata(Visibility.Collapsed));
    /// <summary>
    /// Only calls InitializeComponent; all state lives in the dependency properties, whose defaults
    /// come from the registered metadata.
    /// </summary>
    public ListToolbar() => InitializeComponent();

    /// <summary>
    /// Each CLR wrapper only forwards to GetValue or SetValue. WPF bindings and XAML set the
    /// dependency property directly without calling these setters, so extra logic placed here would
    /// be skipped; a property-changed callback in the metadata is the place for it.
    /// </summary>
    public ICommand? AddCommand
    {
        // The cast yields null when no command has been set, matching the null default.
        get => (ICommand?)GetValue(AddCommandProperty);
        set => SetValue(AddCommandProperty, value);
    }

    public ICommand? EditCommand
    {
        get => (ICommand?)GetValue(EditCommandProperty);
        set => SetValue(EditCommandProperty, value);
    }

    public ICommand? DeleteCommand
    {
        get => (ICommand?)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public ICommand? ActivateCommand
    {
        get => (ICommand?)GetValue(ActivateCommandProperty);
        set => SetValue(ActivateCommandProperty, value);
    }

    public ICommand? DeactivateCommand
    {
        get => (ICommand?)GetValue(DeactivateCommandProperty);
        set => SetValue(DeactivateCommandProperty, value);
    }

    public ICommand? SearchCommand
    {
        get => (ICommand?)GetValue(SearchCommandProperty);
        set => SetValue(SearchCommandProperty, value);
    }

    public ICommand? ExportCommand
    {
        get => (ICommand?)GetValue(ExportCommandProperty);
        set => SetValue(ExportCommandProperty, value);
    }

    public ICommand? RefreshCommand
    {
        get => (ICommand?)GetValue(RefreshCommandProperty);
        set => SetValue(RefreshCommandProperty, value);
    }

    /// <summary>Sol tarafta serbest içerik alanı.</summary>
    public object? LeftExtraContent
    {
        // Returned uncast because the property is typed as object.
        get => GetValue(LeftExtraContentProperty);
        set => SetValue(LeftExtraContentProperty, value);
    }

    public Visibility ShowLeftExtraContent
    {
        // Unboxing is sound here because the property type and the metadata default both guarantee
        // a Visibility value.
        get => (Visibility)GetValue(ShowLeftExtraContentProperty);
        set => SetValue(ShowLeftExtraContentProperty, value);
    }

    /// <summary>Ekstra buton #1 komutu.</summary>
    public ICommand? ExtraCommand1
    {
        // No code in this class executes the extra commands; only what the host wires up uses
        // them.
        get => (ICommand?)GetValue(ExtraCommand1Property);
        set => SetValue(ExtraCommand1Property, value);
    }

    public string? ExtraIcon1
    {
        get => (string?)GetValue(ExtraIcon1Property);
        set => SetValue(ExtraIcon1Property, value);
    }

    /// <summary>Tooltip metni.</summary>
    public string? ExtraTooltip1
    {
        get => (string?)GetValue(ExtraTooltip1Property);
        set => SetValue(ExtraTooltip1Property, value);
    }

    public Visibility ShowExtra1Button
    {
        get => (Visibility)GetValue(ShowExtra1ButtonProperty);
        set => SetValue(ShowExtra1ButtonProperty, value);
    }

    public ICommand? ExtraCommand2
    {
        get => (ICommand?)GetValue(ExtraCommand2Property);
        set => SetValue(ExtraCommand2Property, value);
    }

    public string? ExtraIcon2
    {
        get => (string?)GetValue(ExtraIcon2Property);
        set => SetValue(ExtraIcon2Property, value);
    }

    public string? ExtraTooltip2
    {
        get => (string?)GetValue(ExtraTooltip2Property);
        set => SetValue(ExtraTooltip2Property, value);
    }

    public Visibility ShowExtra2Button
    {
        get => (Visibility)GetValue(ShowExtra2ButtonProperty);
        set => SetValue(ShowExtra2ButtonProperty, value);
    }

    public ICommand? ExtraCommand3
    {
        get => (ICommand?)GetValue(ExtraCommand3Property);
        set => SetValue(ExtraCommand3Property, value);
    }

    public string? ExtraIcon3
    {
        get => (string?)GetValue(ExtraIcon3Property);
        set => SetValue(ExtraIcon3Property, value);
    }

    public string? ExtraTooltip3
    {
        get => (string?)GetValue(ExtraTooltip3Property);
        set => SetValue(ExtraTooltip3Property, value);
    }

    public Visibility ShowExtra3Button
    {
        get => (Visibility)GetValue(ShowExtra3ButtonProperty);
        set => SetValue(ShowExtra3ButtonProperty, value);
    }


    public ICommand? ExtraCommand4
    {
        get => (ICommand?)GetValue(ExtraCommand4Property);
        set => SetValue(ExtraCommand4Property, value);
    }

    public string? ExtraIcon4
    {
        get => (string?)GetValue(ExtraIcon4Property);
        set => SetValue(ExtraIcon4Property, value);
    }

    public string? ExtraTooltip4
    {
        get => (string?)GetValue(ExtraTooltip4Property);
        set => SetValue(ExtraTooltip4Property, value);
    }

    public Visibility ShowExtra4Button
    {
        get => (Visibility)GetValue(ShowExtra4ButtonProperty);
        set => SetValue(ShowExtra4ButtonProperty, value);
    }

    public ICommand? ExtraCommand5
    {
        get => (ICommand?)GetValue(ExtraCommand5Property);
        set => SetValue(ExtraCommand5Property, value);
    }

    public string? ExtraIcon5
    {
        get => (string?)GetValue(ExtraIcon5Property);
        set => SetValue(ExtraIcon5Property, value);
    }

    public string? ExtraTooltip5
    {
        get => (string?)GetValue(ExtraTooltip5Property);
        set => SetValue(ExtraTooltip5Property, value);
    }

    public Visibility ShowExtra5Button
    {
        get => (Visibility)GetValue(ShowExtra5ButtonProperty);
        set => SetValue(ShowExtra5ButtonProperty, value);
    }
    /// <summary>
    /// Non-nullable by signature, and its metadata default of an empty string means an unset
    /// toolbar reads "" rather than null.
    /// </summary>
    public string SearchText
    {
        get => (string)GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    public Visibility ShowAddButton
    {
        get => (Visibility)GetValue(ShowAddButtonProperty);
        set => SetValue(ShowAddButtonProperty, value);
    }

    public Visibility ShowEditButton
    {
        get => (Visibility)GetValue(ShowEditButtonProperty);
        set => SetValue(ShowEditButtonProperty, value);
    }

    public Visibility ShowActivateButton
    {
        get => (Visibility)GetValue(ShowActivateButtonProperty);
        set => SetValue(ShowActivateButtonProperty, value);
    }

    public Visibility ShowDeactivateButton
    {
        get => (Visibility)GetValue(ShowDeactivateButtonProperty);
        set => SetValue(ShowDeactivateButtonProperty, value);
    }

    public Visibility ShowDeleteButton
    {
        get => (Visibility)GetValue(ShowDeleteButtonProperty);
        set => SetValue(ShowDeleteButtonProperty, value);
    }

    public Visibility ShowSearch
    {
        get => (Visibility)GetValue(ShowSearchProperty);
        set => SetValue(ShowSearchProperty, value);
    }

    public Visibility ShowExportButton
    {
        get => (Visibility)GetValue(ShowExportButtonProperty);
        set => SetValue(ShowExportButtonProperty, value);
    }

    public Visibility ShowRefreshButton
    {
        get => (Visibility)GetValue(ShowRefreshButtonProperty);
        set => SetValue(ShowRefreshButtonProperty, value);
    }

    /// <summary>
    /// Acts only on Enter. The event is not marked handled, so it still reaches later handlers.
    /// </summary>
    private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        // Null-conditional check: with no SearchCommand bound, the comparison is false and nothing
        // runs. For example, Enter with a command whose CanExecute(null) returns false does
        // nothing, while Tab already returns at the previous check.
        if (SearchCommand?.CanExecute(null) == true)
            SearchCommand.Execute(null);
    }
}
