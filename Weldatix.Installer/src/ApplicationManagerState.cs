namespace Weldatix.Installer
{
    /// <summary>
    /// <para>[EN] - Enumerator used for identifying the state of the game patch </para>
    /// <para>[IT] - L'enumeratore usato per identificare lo stato dell'applicazione aggiornamento gioco</para>
    /// </summary>
    public enum ApplicationManagerState
    {
        /// <summary>
        /// Init ? Check
        /// </summary>
        InitErrorCheck = 1,

        /// <summary>
        /// Attesa dell comandi utente
        /// </summary>
        Ready = 2,


        /// <summary>
        /// Ricerca Server
        /// </summary>
        GetAddress = 3,


        /// <summary>
        /// Login su Server
        /// </summary>
        Login = 4,
        /// <summary>
        /// Get informazioni su patch
        /// </summary>
        GetDescription = 5,

        /// <summary>
        /// Errore
        /// </summary>
        Error = 6,


        /// <summary>
        /// Values start at 1, so the zero default matches no member; Done, declared after this,
        /// implicitly takes 8, so adding a member here shifts it.
        /// </summary>
        SendLogs = 7,
        /// <summary>
        /// Done - Check and install files
        /// </summary>
        Done

    }
}
