using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelvoTor.Services;

/// <summary>
/// Données de présence du personnage.
/// </summary>
public class SellaroPresenceData
{
    public string? CharacterName { get; set; }
    public int CharacterLevel { get; set; }
    public int CharacterPrestige { get; set; }
    public string? MapName { get; set; }
    public bool InFight { get; set; }
}

/// <summary>
/// Service de commande : les commandes à envoyer au client sont mises en
/// attente et retirées quand elles sont lues.
/// </summary>
public static class SellaroCommandService
{
    private static readonly ConcurrentQueue<object> _queue = new();

    /// <summary>
    /// Anonymous objects serialize with these lowercase property names, e.g.
    /// {"type":"openUrl","url":...}.
    /// </summary>
    public static void EnqueueOpenUrl(string url)
        => _queue.Enqueue(new { type = "openUrl", url });

    public static void EnqueueNotification(string message)
        => _queue.Enqueue(new { type = "notification", message });

    /// <summary>Retourne toutes les commandes en attente et vide la file.</summary>
    public static string DequeueAllAsJson()
    {
        // An empty queue returns an empty JSON array without allocating a list.
        if (_queue.IsEmpty) return "[]";
        var items = new List<object>();
        // Commands enqueued by other threads during the drain are picked up too, and no command is
        // returned to two callers.
        while (_queue.TryDequeue(out var cmd))
            items.Add(cmd);
        return JsonSerializer.Serialize(items);
    }
}
