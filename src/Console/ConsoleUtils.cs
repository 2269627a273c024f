/*
 * Sets the console title while swallowing any exception, and registers one Win32 console control
 * handler at a time. The static field holds the registered delegate so a reference stays alive
 * while native code may still call it, and release removes exactly that delegate.
 */
using System;
using System.Runtime.InteropServices;


namespace RenlaVan.Utilities.Console
{


    //===========================================================================
    public static class ConsoleUtils
    {

        //-----------------------------------------------------------------------
        /// <summary>
        /// Sets the title of the console window
        /// </summary>
        /// <param name="title">Title to set</param>
        public static void SetConsoleTitle( string title )
        {
            // Any exception from setting the title is ignored, so the call never fails.
            try
            {
                System.Console.Title = title;
            }
            catch { }
        }


        //-----------------------------------------------------------------------
        private static ConsoleCtrlHandlerDelegate _consoleCtrlHandler;

        /// <summary>
        /// Binds the Win32 SetConsoleCtrlHandler function; add true registers the delegate, false
        /// removes it.
        /// </summary>
        [DllImport( "kernel32.dll", EntryPoint = "SetConsoleCtrlHandler", SetLastError = true )]
        static extern bool IntSetConsoleCtrlHandler( ConsoleCtrlHandlerDelegate handlerProc, bool add );


        //-----------------------------------------------------------------------
        public delegate bool ConsoleCtrlHandlerDelegate( CtrlType eventCode );

        //-----------------------------------------------------------------------
        public enum CtrlType
        {
            /// <summary>
            /// These values are the Win32 control event codes passed to the handler; codes 3 and 4
            /// have no member.
            /// </summary>
            ControlC = 0,
            ControlBreak = 1,
            ControlClose = 2,
            ControlLogOff = 5,
            ControlShutdown = 6
        }


        //-----------------------------------------------------------------------
        /// <summary>
        /// Sets the handler delegate method for Console window events.
        /// </summary>
        public static void SetConsoleCtrlHandlerEx( ConsoleCtrlHandlerDelegate consoleCtrlEventHandler )
        {
            // Removes the earlier delegate first, so only one handler from this class is
            // registered.
            if ( _consoleCtrlHandler != null )
                ReleaseConsoleCtrlHandlerEx();

            _consoleCtrlHandler = consoleCtrlEventHandler;
            IntSetConsoleCtrlHandler( _consoleCtrlHandler, true );
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Releases the current WinAPI console window handler delegate.
        /// </summary>
        public static void ReleaseConsoleCtrlHandlerEx()
        {
            // Does nothing when no handler is registered, so repeated calls are harmless.
            if ( _consoleCtrlHandler == null )
                return;

            IntSetConsoleCtrlHandler( _consoleCtrlHandler, false );
            // Cleared so the next registration does not try to remove it again.
            _consoleCtrlHandler = null;
        }

    }
}
