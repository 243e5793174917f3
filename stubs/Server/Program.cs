// Stand-in for the GBDDC data server: `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080`.
GbddcStub.GbddcServer.Run(args);
