/*
 * Hooks Visual Studio's command-executing event between Start and Stop. When the command with ID
 * 935 in the standard 97 command set is about to run, it tries view navigation first, and a
 * successful navigation replaces the command's default handling.
 */
using System;
using System.ComponentModel.Composition;

using DevExpress.CodeRush.Platform;
using DevExpress.CodeRush.VisualStudio;
using DevExpress.CodeRush.VisualStudio.Commands;
using static DevExpress.CodeRush.Platform.Diagnostics.Log;

namespace DevExpress.CodeAnalysis.Html.Features.Navigation.GoToView {
    [Export(typeof(IStartable))]
    internal sealed class GoToDefinitionCommandWatcher : IStartable {
        [Import]
        internal IViewNavigationService NavigationService { get; set; }
        [Import]
        internal IVSEvents VSEvents { get; set; }
        private void ehCommandExecuting(object sender, CommandExecutingEventArgs ea) {
            try {
                if(ea.CommandGroup != VisualStudioCommands.CMDSETID_StandardCommandSet97 || ea.CommandID != 935)
                    return;
                // The async navigation is waited on synchronously because the cancel flags must be
                // set before the handler returns; a false result lets Visual Studio run the
                // command normally.
                if(!NavigationService.TryNavigateToViewAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                    return;
                ea.CancelDefault = true;
                ea.CancelEvent = true;
            }
            catch(Exception ex) {
                SendException(ex);
            }
        }
        public void Start() {
            VSEvents.CommandExecuting += ehCommandExecuting;
        }
        public void Stop() {
            VSEvents.CommandExecuting -= ehCommandExecuting;
        }
        public int Order { get { return 445; } }
    }
}
