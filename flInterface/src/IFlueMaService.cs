using System;
using Utils;


namespace flInterface
{
    /// <summary>
    /// EntryPoint ... siehe IFlueMa
    /// </summary>
    public interface IFlueMaService
    {

        /// <summary>
        /// Name of the registered user entry.
        /// </summary>
        String AnwenderEintrag  {get;}

        /// <summary>
        /// Returns the logged-in application object; gesperrt is output and reports whether the
        /// account is locked.
        /// </summary>
        IFlueMa Login(string Name, string Passwort, out bool gesperrt);

        /// <summary>
        /// Nur vom Anwender erzwungen, bestätigt den Zugang und setzt das
        /// temporäre Passwort.
        /// </summary>
        /// <param name="UserName">Anwendername.</param>
        /// <param name="SperreLoeschen">feror.</param>
        /// <returns>Ob erfolgreich</returns>
        bool NeuesPasswort(string UserName, bool SperreLoeschen = false);

		/// <summary>
		/// Neuer Anwender was sich als Admin registriert
		/// </summary>
		/// <param name="force">neuer Admin überall erlaubt (vermutlich neu Database)</param>
		void AdminZugangEinrichten(bool force = false);

        /// <summary>
        /// Closes every open application object and connection of this service.
        /// </summary>
        void CloseAll();
    }
}
