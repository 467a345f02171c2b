// The panel's part: builds ScalewayProvisioningProvider as the panel does, with its settings,
// logger, transport and store, and runs one job for each command typed on standard input.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.Scaleway.Application;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;
using ScalewayHost;

// Reads a required environment variable and throws InvalidOperationException naming it when the
// variable is absent, so a missing setting stops the program before any command is read.
static string Setting(string name) =>
    Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException($"{name} is not set");

// The zone is the only configuration value the provider gets, stored under
// ScalewayConfigKeys.Zone.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?> { [ScalewayConfigKeys.Zone] = Setting("SCALEWAY_ZONE") })
    .Build();
// LogToStandardErrorThreshold at Trace, the lowest level, sends every log message to standard
// error, so standard output carries only the one answer line each command prints.
using var logging = LoggerFactory.Create(builder =>
    builder.AddSimpleConsole(console => console.SingleLine = true)
        .AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace));
IVirtualServerListPlugin plugin = new ScalewayProvisioningProvider(
    configuration, logging.CreateLogger<ScalewayProvisioningProvider>(),
    new StandInTransport(Setting("SCALEWAY_API_ADDRESS")), new MemoryStore());
// One connection is built here and reused by every command: the secret key goes in as the API
// token, the project id as the account id, and SSL is always on.
var connection = new PanelServerConnection(ScalewayConnectionDefaults.Host, ScalewayConnectionDefaults.Port, UseSsl: true,
    Setting("SCALEWAY_SECRET_KEY"), Setting("SCALEWAY_PROJECT_ID"));

// Each service's reference, kept from its create as the panel keeps it on the service.
var references = new Dictionary<int, string>();
var ct = CancellationToken.None;

// ReadLine gives null at end of input, which ends the loop and the program.
while (Console.ReadLine() is { } line)
{
    // Empty entries are dropped so repeated spaces still give clean words; a blank or all-space
    // line gives no words and is skipped.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }

    // Any exception is printed as one error line and the loop goes on. This includes a bad number
    // in int.Parse and a command with too few words. A ScalewayApiException is named by its Kind,
    // anything else by its type name, for example "error FormatException: ...".
    try
    {
        Console.WriteLine(await RunAsync(words));
    }
    catch (Exception error)
    {
        var kind = error is ScalewayApiException scaleway ? scaleway.Kind.ToString() : error.GetType().Name;
        Console.WriteLine($"error {kind}: {error.Message}");
    }
}

// Commands that need a context other than PanelAccountContext are answered in the first switch.
// Every other word falls through to the account switch below, which needs a numeric second word.
async Task<string> RunAsync(string[] words)
{
    switch (words[0])
    {
        case "test":
            return (await plugin.TestServerConnectionAsync(new(connection), ct)).Outcome.ToString();
        case "plans":
            // Shifting right by 20 turns bytes into MiB, for example 2147483648 >> 20 = 2048.
            return ValueLine(await plugin.ListPlansAsync(new(connection), ct), plans => string.Join(", ",
                plans.Select(plan => $"{plan.Name} ({plan.CpuCores} cpu, {plan.MemoryBytes >> 20} MiB)")));
        case "images":
            return ValueLine(await plugin.ListImagesAsync(new(connection), ct), images => string.Join(", ",
                images.Select(image => $"{image.Id} {image.Name}")));
        case "list":
            // An optional second word is the cursor; the "next:" value printed here is what to
            // pass back to get the following page.
            var page = await plugin.ListServersAsync(new(connection, words.ElementAtOrDefault(1)), ct);
            return page.Reason is { } refusal
                ? $"Refused {refusal}"
                : $"{page.Outcome} [{string.Join(", ", page.Accounts.Select(account =>
                    $"{account.Reference} {account.Name} {account.PowerState}"))}] next: {page.NextCursor ?? "none"}";
        case "create":
            // Words are the service id, name, plan, image, then the rest rejoined with single
            // spaces as the key line. The plan carries only its name; its sizes are zero and its
            // last field null.
            var service = new PanelService(int.Parse(words[1]), null);
            var created = await plugin.CreateServerAsync(new(connection, service, words[2],
                new VirtualServerPlan(words[3], 0, 0, null), words[4], string.Join(' ', words[5..])), ct);
            // The reference is kept only when the create returned a value, so a refused create
            // leaves any earlier reference for that service id in place.
            if (created.Value is { } instance)
            {
                references[service.ServiceId] = instance.Reference;
            }

            return ValueLine(created, server => $"{server.Reference} {server.Ipv4Address} {server.Ipv6Address}");
        case "plan":
            return ActionLine(await plugin.ChangePlanAsync(new(connection, Service(words[1]), new PanelPackage(words[2])), ct));
    }

    // The second word is parsed as a service id here, before the command name is matched against
    // the arms below.
    var account = new PanelAccountContext(connection, Service(words[1]));
    return words[0] switch
    {
        "start" => ActionLine(await plugin.StartServerAsync(account, ct)),
        "stop" => ActionLine(await plugin.StopServerAsync(account, ct)),
        "reboot" => ActionLine(await plugin.RebootServerAsync(account, ct)),
        "suspend" => ActionLine(await plugin.SuspendServerAsync(new(connection, account.Service), ct)),
        "unsuspend" => ActionLine(await plugin.UnsuspendServerAsync(account, ct)),
        "terminate" => ActionLine(await plugin.TerminateServerAsync(new(connection, account.Service), ct)),
        "rebuild" => ValueLine(await plugin.RebuildServerAsync(new(connection, account.Service), ct), password => "new password set"),
        "password" => ValueLine(await plugin.ResetRootPasswordAsync(new(connection, account.Service), ct), password => "new password set"),
        "console" => ValueLine(await plugin.CreateConsoleSessionAsync(account, ct), console => console.Address.ToString()),
        "usage" => ValueLine(await plugin.GetServerUsageAsync(account, ct), usage => $"{usage.PowerState} at {usage.ReadAt:u}"),
        _ => $"unknown command {words[0]}",
    };
}

// A service id with no create in this session gets a null reference.
PanelService Service(string id)
{
    var serviceId = int.Parse(id);
    return new(serviceId, references.GetValueOrDefault(serviceId));
}

// TrimEnd drops the trailing space left when Reason is null, so a plain success prints just its
// outcome, such as "Done".
static string ActionLine(PanelActionResult result) => $"{result.Outcome} {result.Reason}".TrimEnd();

// The outcome and described value are printed when a value came back; otherwise the outcome and
// refusal reason are printed, trimmed the same way as ActionLine.
static string ValueLine<T>(ValueResult<T, PanelRefusalReason> result, Func<T, string> describe) =>
    result.Value is { } value ? $"{result.Outcome} {describe(value)}" : $"{result.Outcome} {result.Reason}".TrimEnd();
