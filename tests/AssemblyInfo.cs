using Xunit;

// Installer and UI tests share the fixed IPC endpoint, static queues and one display
[assembly: CollectionBehavior(DisableTestParallelization = true)]
