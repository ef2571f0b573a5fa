// Stand-in for the company's Virtual Operator (VICO) server: runs it alone on this machine.
await VicoServer.Server.Create(args).RunAsync();
