// The message window is named mbx in ValbeRio and in ValbeRio.Dialogs alike.
global using mbx = ValbeRio.Dialogs.mbx;
