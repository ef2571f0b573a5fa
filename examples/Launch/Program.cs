// Opens the app on the headless phone against the stand-in VICO server, as Android would, then
// takes each argument as one user action and prints what the phone shows after it.
//   tap:<text>  type:<Entry>=<text>  pick:<Picker>=<item>  answer:<yes|no> (the next alert)
//   push:<entry point URL> (empty: a message without one)  notification:<n>  go:<route>  link:<URL>
using HeadlessPhone;
using ObbeRa;
using ObbeRa.Services;

var endpoint = new Uri(new ConfigurationService().Config.VICOEndpoint);
var (server, address) = await VicoServer.Server.StartAsync(endpoint.GetLeftPart(UriPartial.Authority));
Console.WriteLine($"VICO stand-in server on {address}");

var phone = Phone.Install(typeof(MainApplication).Assembly);
phone.StartApp();
phone.OpenMainActivity();
Console.WriteLine(phone.Describe());

foreach (var action in args)
{
    Console.WriteLine($"\n> {action}");
    var (verb, value) = (action.Split(':', 2)[0], action.Split(':', 2).ElementAtOrDefault(1) ?? "");
    var (name, text) = (value.Split('=', 2)[0], value.Split('=', 2).ElementAtOrDefault(1) ?? "");
    switch (verb)
    {
        case "tap": phone.Tap(value); break;
        case "type": phone.Type(name, text); break;
        case "pick": phone.Pick(name, text); break;
        case "answer": phone.AlertAnswers.Enqueue(value == "yes"); break;
        case "push":
            phone.Push(value.Length > 0 ? new Dictionary<string, string> { ["EntryPoint"] = value } : new Dictionary<string, string>(),
                "Breakdown update", "There is news about your breakdown.");
            break;
        case "notification": phone.TapNotification(int.Parse(value) - 1); break;
        case "go": phone.Go(value); break;
        case "link": phone.FollowLink(value); break;
        default: throw new ArgumentException($"Unknown action \"{action}\".");
    }
    Console.WriteLine(phone.Describe());
}

await server.StopAsync();
