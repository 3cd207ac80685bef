/*
 * Signature for handlers of articulator change events, which receive the sender and an
 * ArticulatorEventArgs.
 */
namespace EvreNor;

public delegate void ArticulatorChangedEventHandler(object sender, ArticulatorEventArgs e);
