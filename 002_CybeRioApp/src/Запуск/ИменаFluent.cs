// FluentAvaloniaUI 3 даёт своим элементам приставку FA: прежние имена кода указывают на них.
global using ContentDialog = FluentAvalonia.UI.Controls.FAContentDialog;
global using ContentDialogResult = FluentAvalonia.UI.Controls.FAContentDialogResult;
global using InfoBarSeverity = FluentAvalonia.UI.Controls.FAInfoBarSeverity;
