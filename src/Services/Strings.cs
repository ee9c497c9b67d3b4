/*
 * Holds the launcher's user-facing text in French, English and Spanish, and turns a key plus a
 * language code into display text. Three private read-only tables map the same string keys to
 * text. Get picks a table by code, then falls back to the French table, then to the key itself, so
 * a missing entry shows the key instead of failing. Entries holding {0} are templates that Get
 * returns unfilled, so any substitution happens outside it. Key prefixes group the text: btn_ for
 * button captions (the _pct ones carry a percentage), status_, info_, load_, account and vote
 * lines, online counts and stage_ for update steps.
 */
using System.Collections.Generic;

namespace VelvoTor.Services;

/// <summary>
/// The three tables are built once, when the class is first used, and nothing here modifies them
/// afterwards. Adding a language needs a new table and a new arm in Get's switch; any other code
/// ends up in French. Adding a key needs an entry in Fr at least, because Fr is the fallback for
/// every language. It also needs entries in En and Es, or those languages will show the French
/// text.
/// </summary>
public static class Strings
{
    /// <summary>
    /// French table. It is the default for any language code other than "en" and "es", and the
    /// second step of every lookup. It uses the default comparer, so keys match ordinally and
    /// case-sensitively: "Btn_Play" finds nothing and comes back unchanged. The entries use index
    /// initializers, which assign through the indexer, so a key written twice keeps its last value
    /// instead of failing when the table is built. online_single and online_plural are two separate
    /// keys, so the singular or plural choice from the count belongs to the caller; Get does no
    /// pluralising.
    /// </summary>
    private static readonly Dictionary<string, string> Fr = new()
    {
        // Boutons
        ["btn_play"]            = "LANCER LE JEU",
        ["btn_install"]         = "INSTALLER",
        ["btn_checking"]        = "VÉRIFICATION...",
        ["btn_launching"]       = "LANCEMENT...",
        ["btn_launched"]        = "JEU LANCÉ",
        ["btn_launch_error"]    = "ERREUR LANCEMENT",
        ["btn_repair"]          = "RÉPARATION REQUISE",
        ["btn_install_done"]    = "INSTALLATION TERMINÉE",
        ["btn_install_fail"]    = "INSTALLATION ÉCHOUÉE",
        ["btn_error_retry"]     = "ERREUR - RÉESSAYER",
        ["btn_diagnostic"]      = "DIAGNOSTIC...",
        ["btn_select_server"]   = "SÉLECTIONNER UN SERVEUR",
        ["btn_error"]           = "ERREUR",
        ["btn_check_install"]   = "VÉRIFIER L'INSTALLATION",
        ["btn_uptodate"]        = "À JOUR",
        ["btn_done"]            = "TERMINÉ",
        ["btn_zaap"]            = "Liaison Client..",

        // Boutons avec progression
        ["btn_verif_pct"]       = "VÉRIF ({0}%)",
        ["btn_repair_pct"]      = "RÉPARATION ({0}%)",
        ["btn_verif_full"]      = "VÉRIFICATION ({0}%)",
        ["btn_install_pct"]     = "INSTALLATION ({0}%)",
        ["btn_dl_pct"]          = "TÉLÉCHARGEMENT ({0}%)",
        ["btn_process_pct"]     = "TRAITEMENT ({0}%)",

        // Statuts
        ["status_waiting"]      = "En attente...",
        ["status_ready"]        = "Prêt à jouer",
        ["status_offline"]      = "Mode hors ligne",
        ["status_security"]     = "Vérification de sécurité...",
        ["status_launching"]    = "Lancement du jeu...",
        ["status_launched"]     = "Jeu lancé avec serveur Zaap intégré !",
        ["status_launch_fail"]  = "Impossible de lancer le jeu",
        ["status_corrupted"]    = "Fichiers corrompus détectés",
        ["status_install_ok"]   = "Installation réussie !",
        ["status_connect"]      = "Test de connectivité...",
        ["status_installing"]   = "Installation du client...",
        ["status_inst_error"]   = "Erreur d'installation",
        ["status_select"]       = "Veuillez sélectionner un serveur.",
        ["status_verif_err"]    = "Erreur lors de la vérification/lancement",
        ["status_error"]        = "Erreur",

        // Infos
        ["info_integrity"]      = "Contrôle d'intégrité...",
        ["info_zaap"]           = "Démarrage du serveur Zaap...",
        ["info_running"]        = "Dofus en cours d'exécution",
        ["info_selected"]       = "Serveur sélectionné",
        ["info_load_error"]     = "Erreur de chargement",
        ["info_start_error"]    = "Erreur de démarrage",
        ["info_ready"]          = "Prêt à jouer !",
        ["info_inst_error"]     = "Erreur d'installation",
        ["info_retry"]          = "Veuillez réessayer",
        ["info_to_repair"]      = "{0} fichiers à réparer",

        // Loading
        ["load_init"]           = "Initialisation...",
        ["load_prepare"]        = "Préparation du chargement",
        ["load_servers"]        = "Chargement des serveurs...",
        ["load_loading"]        = "Chargement en cours...",
        ["load_redirect"]       = "Redirection vers la page principale...",

        // Compte
        ["account_default"]     = "Mon compte",
        ["account_logged"]      = "Connecté en tant que {0}",
        ["vote_on"]             = "🔔 Notifications de vote",
        ["vote_off"]            = "🔕 Notifications de vote",
        ["logout"]              = "Se déconnecter",
        ["online_single"]       = "{0} joueur en ligne",
        ["online_plural"]       = "{0} joueurs en ligne",

        // Étapes update
        ["stage_manifest"]      = "Téléchargement des informations...",
        ["stage_downloading"]   = "Téléchargement en cours...",
        ["stage_extracting"]    = "Extraction des fichiers...",
        ["stage_verifying"]     = "Vérification des fichiers...",
        ["stage_finalcheck"]    = "Vérification finale...",
        ["stage_installing"]    = "Installation en cours...",
        ["stage_fallback"]      = "Utilisation de la méthode de secours...",
        ["stage_completed"]     = "Opération terminée avec succès",
        ["stage_uptodate"]      = "Le client est déjà à jour",
        ["stage_error"]         = "Erreur : {0}",
        ["stage_processing"]    = "Traitement en cours...",
    };

    /// <summary>
    /// English table. It holds the same 71 keys as Fr, in the same order, so each English lookup
    /// for a current key is answered here and the French fallback in Get is only reached for a key
    /// added to Fr alone. A translation must keep {0} where the French has it. Get returns the text
    /// as stored, so a translation that drops the placeholder silently loses the value that would
    /// have been inserted. vote_on and vote_off differ only by the bell icon, in every language.
    /// </summary>
    private static readonly Dictionary<string, string> En = new()
    {
        ["btn_play"]            = "PLAY GAME",
        ["btn_install"]         = "INSTALL",
        ["btn_checking"]        = "CHECKING...",
        ["btn_launching"]       = "LAUNCHING...",
        ["btn_launched"]        = "GAME LAUNCHED",
        ["btn_launch_error"]    = "LAUNCH ERROR",
        ["btn_repair"]          = "REPAIR REQUIRED",
        ["btn_install_done"]    = "INSTALLATION COMPLETE",
        ["btn_install_fail"]    = "INSTALLATION FAILED",
        ["btn_error_retry"]     = "ERROR - RETRY",
        ["btn_diagnostic"]      = "DIAGNOSIS...",
        ["btn_select_server"]   = "SELECT A SERVER",
        ["btn_error"]           = "ERROR",
        ["btn_check_install"]   = "CHECK INSTALLATION",
        ["btn_uptodate"]        = "UP TO DATE",
        ["btn_done"]            = "DONE",
        ["btn_zaap"]            = "Connecting...",

        ["btn_verif_pct"]       = "CHECK ({0}%)",
        ["btn_repair_pct"]      = "REPAIR ({0}%)",
        ["btn_verif_full"]      = "CHECKING ({0}%)",
        ["btn_install_pct"]     = "INSTALLING ({0}%)",
        ["btn_dl_pct"]          = "DOWNLOADING ({0}%)",
        ["btn_process_pct"]     = "PROCESSING ({0}%)",

        ["status_waiting"]      = "Waiting...",
        ["status_ready"]        = "Ready to play",
        ["status_offline"]      = "Offline mode",
        ["status_security"]     = "Security check...",
        ["status_launching"]    = "Launching game...",
        ["status_launched"]     = "Game launched with Zaap server!",
        ["status_launch_fail"]  = "Cannot launch game",
        ["status_corrupted"]    = "Corrupted files detected",
        ["status_install_ok"]   = "Installation successful!",
        ["status_connect"]      = "Connectivity test...",
        ["status_installing"]   = "Installing client...",
        ["status_inst_error"]   = "Installation error",
        ["status_select"]       = "Please select a server.",
        ["status_verif_err"]    = "Verification/launch error",
        ["status_error"]        = "Error",

        ["info_integrity"]      = "Integrity check...",
        ["info_zaap"]           = "Starting Zaap server...",
        ["info_running"]        = "Dofus running",
        ["info_selected"]       = "Server selected",
        ["info_load_error"]     = "Loading error",
        ["info_start_error"]    = "Startup error",
        ["info_ready"]          = "Ready to play!",
        ["info_inst_error"]     = "Installation error",
        ["info_retry"]          = "Please try again",
        ["info_to_repair"]      = "{0} files to repair",

        ["load_init"]           = "Initializing...",
        ["load_prepare"]        = "Preparing",
        ["load_servers"]        = "Loading servers...",
        ["load_loading"]        = "Loading...",
        ["load_redirect"]       = "Loading main page...",

        ["account_default"]     = "My account",
        ["account_logged"]      = "Logged in as {0}",
        ["vote_on"]             = "🔔 Vote notifications",
        ["vote_off"]            = "🔕 Vote notifications",
        ["logout"]              = "Log out",
        ["online_single"]       = "{0} player online",
        ["online_plural"]       = "{0} players online",

        ["stage_manifest"]      = "Downloading information...",
        ["stage_downloading"]   = "Downloading...",
        ["stage_extracting"]    = "Extracting files...",
        ["stage_verifying"]     = "Verifying files...",
        ["stage_finalcheck"]    = "Final check...",
        ["stage_installing"]    = "Installing...",
        ["stage_fallback"]      = "Using fallback method...",
        ["stage_completed"]     = "Operation completed successfully",
        ["stage_uptodate"]      = "Client is up to date",
        ["stage_error"]         = "Error: {0}",
        ["stage_processing"]    = "Processing...",
    };

    /// <summary>
    /// Spanish table, keyed the same as Fr and En, so with the current keys a Spanish lookup never
    /// falls through to French. Some captions differ in length from the other languages (VERIF
    /// against VÉRIFICATION, JUGAR against LANCER LE JEU). Nothing here limits length, so whether a
    /// caption fits its button depends on the interface that shows it.
    /// </summary>
    private static readonly Dictionary<string, string> Es = new()
    {
        ["btn_play"]            = "JUGAR",
        ["btn_install"]         = "INSTALAR",
        ["btn_checking"]        = "VERIFICANDO...",
        ["btn_launching"]       = "INICIANDO...",
        ["btn_launched"]        = "JUEGO INICIADO",
        ["btn_launch_error"]    = "ERROR AL INICIAR",
        ["btn_repair"]          = "REPARACIÓN NECESARIA",
        ["btn_install_done"]    = "INSTALACIÓN COMPLETA",
        ["btn_install_fail"]    = "INSTALACIÓN FALLIDA",
        ["btn_error_retry"]     = "ERROR - REINTENTAR",
        ["btn_diagnostic"]      = "DIAGNÓSTICO...",
        ["btn_select_server"]   = "SELECCIONAR SERVIDOR",
        ["btn_error"]           = "ERROR",
        ["btn_check_install"]   = "VERIFICAR INSTALACIÓN",
        ["btn_uptodate"]        = "ACTUALIZADO",
        ["btn_done"]            = "TERMINADO",
        ["btn_zaap"]            = "Conectando...",

        ["btn_verif_pct"]       = "VERIF ({0}%)",
        ["btn_repair_pct"]      = "REPARACIÓN ({0}%)",
        ["btn_verif_full"]      = "VERIFICANDO ({0}%)",
        ["btn_install_pct"]     = "INSTALANDO ({0}%)",
        ["btn_dl_pct"]          = "DESCARGANDO ({0}%)",
        ["btn_process_pct"]     = "PROCESANDO ({0}%)",

        ["status_waiting"]      = "Esperando...",
        ["status_ready"]        = "Listo para jugar",
        ["status_offline"]      = "Modo sin conexión",
        ["status_security"]     = "Verificación de seguridad...",
        ["status_launching"]    = "Iniciando el juego...",
        ["status_launched"]     = "¡Juego iniciado con servidor Zaap!",
        ["status_launch_fail"]  = "No se puede iniciar el juego",
        ["status_corrupted"]    = "Archivos corruptos detectados",
        ["status_install_ok"]   = "¡Instalación exitosa!",
        ["status_connect"]      = "Prueba de conectividad...",
        ["status_installing"]   = "Instalando cliente...",
        ["status_inst_error"]   = "Error de instalación",
        ["status_select"]       = "Por favor selecciona un servidor.",
        ["status_verif_err"]    = "Error de verificación/inicio",
        ["status_error"]        = "Error",

        ["info_integrity"]      = "Control de integridad...",
        ["info_zaap"]           = "Iniciando servidor Zaap...",
        ["info_running"]        = "Dofus en ejecución",
        ["info_selected"]       = "Servidor seleccionado",
        ["info_load_error"]     = "Error de carga",
        ["info_start_error"]    = "Error de inicio",
        ["info_ready"]          = "¡Listo para jugar!",
        ["info_inst_error"]     = "Error de instalación",
        ["info_retry"]          = "Por favor intenta de nuevo",
        ["info_to_repair"]      = "{0} archivos a reparar",

        ["load_init"]           = "Inicializando...",
        ["load_prepare"]        = "Preparando",
        ["load_servers"]        = "Cargando servidores...",
        ["load_loading"]        = "Cargando...",
        ["load_redirect"]       = "Cargando página principal...",

        ["account_default"]     = "Mi cuenta",
        ["account_logged"]      = "Conectado como {0}",
        ["vote_on"]             = "🔔 Notificaciones de voto",
        ["vote_off"]            = "🔕 Notificaciones de voto",
        ["logout"]              = "Cerrar sesión",
        ["online_single"]       = "{0} jugador en línea",
        ["online_plural"]       = "{0} jugadores en línea",

        ["stage_manifest"]      = "Descargando información...",
        ["stage_downloading"]   = "Descargando...",
        ["stage_extracting"]    = "Extrayendo archivos...",
        ["stage_verifying"]     = "Verificando archivos...",
        ["stage_finalcheck"]    = "Verificación final...",
        ["stage_installing"]    = "Instalando...",
        ["stage_fallback"]      = "Usando método alternativo...",
        ["stage_completed"]     = "Operación completada con éxito",
        ["stage_uptodate"]      = "El cliente ya está actualizado",
        ["stage_error"]         = "Error: {0}",
        ["stage_processing"]    = "Procesando...",
    };

    /// <summary>
    /// Resolves the key in up to three steps: the table for lang, then the French table, then the
    /// key itself. ("btn_play", "en") gives "PLAY GAME". ("btn_play", "de") and ("btn_play", "EN")
    /// match no arm, since codes compare case-sensitively, so both give "LANCER LE JEU". ("nope",
    /// "es") gives "nope". A null lang also lands in the French arm. The French lookup passed as
    /// the default value is evaluated before the En or Es lookup, on every English or Spanish call.
    /// A null key is not handled and makes the dictionary lookup throw ArgumentNullException.
    /// </summary>
    public static string Get(string key, string lang) =>
        lang switch
        {
            "en" => En.GetValueOrDefault(key, Fr.GetValueOrDefault(key, key)),
            "es" => Es.GetValueOrDefault(key, Fr.GetValueOrDefault(key, key)),
            _     => Fr.GetValueOrDefault(key, key),
        };
}
