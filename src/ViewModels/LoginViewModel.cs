using ReactiveUI;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive;
using System.Text.Json;
using System.Threading.Tasks;
using VelvoTor.Models;
using VelvoTor.Services;

namespace VelvoTor.ViewModels;

public class LoginViewModel : ReactiveObject
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    private string _username = "";
    public string Username
    {
        get => _username;
        set => this.RaiseAndSetIfChanged(ref _username, value);
    }

    private string _password = "";
    public string Password
    {
        get => _password;
        set => this.RaiseAndSetIfChanged(ref _password, value);
    }

    private string _errorMessage = "";
    public string ErrorMessage
    {
        get => _errorMessage;
        set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
    }

    public ReactiveCommand<Unit, Unit> LoginCommand { get; }

    /// <summary>
    /// Raised once the login is saved; LoginView then opens the download window.
    /// </summary>
    public event Action? LoginSucceeded;

    public LoginViewModel()
    {
        LoginCommand = ReactiveCommand.CreateFromTask(OnLoginAsync);
    }

    private async Task OnLoginAsync()
    {
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage = "Veuillez remplir tous les champs.";
            return;
        }

        ErrorMessage = "";
        try
        {
            using var response = await _httpClient.PostAsJsonAsync(AppConstants.ApiLoginUrl, new { username = Username, password = Password });
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            var root = doc.RootElement;

            if (response.IsSuccessStatusCode &&
                root.TryGetProperty("success", out var success) && success.ValueKind == JsonValueKind.True &&
                root.TryGetProperty("token", out var token))
            {
                var username = root.TryGetProperty("username", out var name) ? name.GetString() ?? Username : Username;
                StorageService.Save(new UserConfig { Username = username, Token = token.GetString() ?? "" });
                App.DiscordPresence?.SetLauncherIdle(username);
                LoginSucceeded?.Invoke();
            }
            else
            {
                ErrorMessage = root.TryGetProperty("message", out var message)
                    ? message.GetString() ?? "Connexion refusée."
                    : "Connexion refusée.";
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            LoggingService.Warning("Connexion impossible: " + ex.Message);
            ErrorMessage = "Impossible de joindre le serveur. Vérifiez votre connexion.";
        }
        catch (Exception ex)
        {
            LoggingService.Error("Erreur lors de la connexion", ex);
            ErrorMessage = "Réponse invalide du serveur.";
        }
    }
}
