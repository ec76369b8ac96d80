// Stands in for the school's web services: `dotnet run --project stubs/SchoolServer`.
SchoolServer.SchoolServerHost.Build(args).Run();
