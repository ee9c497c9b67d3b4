/*
 * Swaps the login window for a download window once the login view model reports success, and
 * opens the forgot-password and registration links in the system's default handler. The success
 * handler is attached whenever the data context becomes a LoginViewModel, and any failure opening
 * the new window shows up as that view model's error message.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace VelvoTor.Views
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
            // Every change to a LoginViewModel adds a subscription, so assigning the same view
            // model twice runs the handler twice.
            DataContextChanged += (_, __) =>
            {
                if (DataContext is ViewModels.LoginViewModel vm)
                {
                    vm.LoginSucceeded += OnLoginSucceeded;
                }
            };
        }

        private void OnLoginSucceeded()
        {
            // Open download window and close login
            try
            {
                var w = new DownloadView
                {
                    DataContext = new ViewModels.DownloadViewModel()
                };
                // The download window becomes MainWindow, the owner that ErrorPopupService gives its
                // dialogs, as OnLogout makes the login window MainWindow.
                if (Avalonia.Application.Current?.ApplicationLifetime is
                    Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                {
                    desktop.MainWindow = w;
                }
                // The new window is shown before this one closes, so an open window remains
                // throughout.
                w.Show();
                this.Close();
            }
            catch (Exception)
            {
                if (DataContext is ViewModels.LoginViewModel vm)
                    vm.ErrorMessage = "Impossible d'ouvrir le launcher.";
            }
        }

        private void OnForgotPasswordPressed(object? sender, PointerPressedEventArgs e) => OpenUrl(AppConstants.ForgotPasswordUrl);

        private void OnRegisterPressed(object? sender, PointerPressedEventArgs e) => OpenUrl(AppConstants.RegisterUrl);

        private static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute lets the operating system open the URL with its default handler
                // instead of running it as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch
            {
                // Ignore link opening errors
            }
        }
    }
}
