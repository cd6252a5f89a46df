// Stand-in for the Activation Server, a licence server that can't be had here. It always refuses:
// every activation request gets a 403 problem naming the device it was sent, and no licence is ever
// handed out, whatever the input, setting or date.
var app = WebApplication.CreateBuilder(args).Build();

app.MapGet("api/pelvezo-licencing/v1/activation", (HttpRequest request) =>
    Results.Problem(
        statusCode: StatusCodes.Status403Forbidden,
        title: "Activation Refused",
        detail: $"The stand-in Activation Server refuses device '{request.Headers["Device-Id"]}' " +
                $"named '{request.Headers["Device-Name"]}': it hands out no licence."));

app.Run();
