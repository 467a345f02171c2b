// Stand-in for Scaleway's Instance and Block APIs, which can't be had here. Start it with
// dotnet run --project stubs/ScalewayApi -- --port 8443 --secret-key KEY --project-id PROJECT
ScalewayApi.StandInApi.Build(args).Run();
