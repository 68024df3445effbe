using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using GameCommon;
using GameCommon.Aptitude;
using GameMetricsApi;
using LitJson;
using UnityEngine;
using Xunit;

public class BuildTests
{
	static AptitudeResponse.Item Item(string json) => new AptitudeResponse.Item(41, JsonMapper.ToObject(json));

	[Fact]
	public void AptitudeItemsParse()
	{
		var step = """["LB1",null,null,null,null,null,null,null,"SW8"]""";
		var four = string.Join(",", Enumerable.Repeat(step, 4));
		var a = new AbstractReasoningSequenceFactory().FromResponseItem(Item($$"""{"sequence":[{{four}}],"options":[{{four}}]}"""));
		var s = a.choices[3].symbols[1];
		Assert.Equal((41, 4, 2, 4), (a.id, a.missingIndex, a.values[0].symbols.Length, a.choices.Length));
		Assert.Equal((AbstractReasoningStep.Direction.SE, AbstractReasoningStep.Size.SMALL, AbstractReasoningStep.Shading.EMPTY, 8), (s.direction, s.size, s.shading, s.type));

		var n = new NumeracySequenceFactory().FromResponseItem(Item("""{"sequence":[2,4,6,null,10,-12]}"""));
		Assert.Equal(new[] { 2, 4, 6, 0, 10, -12 }, n.values);
		Assert.Equal(3, n.missingIndex);

		var c = new NumericalReasoningChartQuestionFactory().FromResponseItem(Item("""{"stem":{"id":7},"question":"How much?","options":["10 ","20",""]}"""));
		Assert.Equal((7, "How much?"), (c.stemId, c.questionText));
		Assert.Equal(new[] { "10", "20" }, c.options);

		var v = new VerbalReasoningComprehensionFactory().FromResponseItem(Item("""{"stem":{"id":5,"title":"Bees ","intro":"Read.","text":"Bees hum."},"question":"Do bees hum?","options":["Yes","No",""]}"""));
		Assert.Equal((5, "Bees", "Bees hum.", "Do bees hum?"), (v.passageId, v.passageTitle, v.passageText, v.questionText));
		Assert.Equal(new[] { "Yes", "No" }, v.choices);

		Assert.Throws<ItemParseException>(() => new NumeracySequenceFactory().FromResponseItem(Item("""{"sequence":[2,4,"six",null,10,12]}""")));
	}

	[Fact]
	public void LoginSavedLoadedDeleted()
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		SCSavedLogin.Save(dir, "player1", "prs1", "apt1", "1234");
		var login = SCSavedLogin.Load(dir);
		Assert.Equal(("player1", "prs1", "prs1", "apt1", "1234"), (login.playerKey, login.sessionKey, login.sessionKeyPrs, login.sessionKeyApt, login.pin));
		SavedLogin.Delete(dir);
		Assert.Null(SCSavedLogin.Load(dir));
		File.WriteAllText(Path.Combine(dir, ".saved_login"), "{");
		Assert.Null(SCSavedLogin.Load(dir));
	}

	[Fact]
	public void IniSettingsRead()
	{
		var file = Path.GetTempFileName();
		File.WriteAllText(file, "; settings\n[Game]\nData_Folder = /tmp/x  # where\nspeed: 1.5\n[api]\nretries = many\n");
		var config = new IniConfig(file);
		Assert.Equal("/tmp/x", config.GetString("game", "data_folder"));
		Assert.Equal(1.5f, config.GetFloat("GAME", "speed"));
		Assert.Equal(3, config.GetInt("api", "retries", 3));
		Assert.Equal("prod", config.GetString("api", "environment", "prod"));
	}

	[Fact]
	public void I18nTranslatesRightToLeft()
	{
		Headless.Reset();
		Headless.resourcesPath = Path.Combine(AppContext.BaseDirectory, "data", "Resources");
		try
		{
			I18n.ChangeLocale("ar_SA");
			Assert.Equal("السؤال {0}/{1}", I18n._("lbl", "Question {0}/{1}", true));
			// Laid out for a left-to-right renderer: read right to left it says "السؤال 3/12".
			Assert.Equal("21/3 " + new string("السؤال".Reverse().ToArray()), I18n.FormatString(I18n._("lbl", "Question {0}/{1}"), 3, 12));
			Assert.Equal("70:50", I18n.FormatString("{0:d2}:{1:d2}", 5, 7));
		}
		finally
		{
			I18n.ChangeLocale("en_GB");
		}
	}

	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// Answers each request with an empty 200, keeping its path and body.
	static HttpListener Listen(int port, ConcurrentQueue<(string path, string body)> got)
	{
		var l = new HttpListener();
		l.Prefixes.Add($"http://127.0.0.1:{port}/");
		l.Start();
		Task.Run(() =>
		{
			while (true)
			{
				var c = l.GetContext();
				got.Enqueue((c.Request.Url.AbsolutePath, new StreamReader(c.Request.InputStream).ReadToEnd()));
				c.Response.Close();
			}
		});
		return l;
	}

	// Steps frames until done: replies come back through the engine's main-thread queue.
	static void Until(Func<bool> done)
	{
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < 1000, "no reply");
			Thread.Sleep(5);
			Headless.Frame();
		}
	}

	static void Run(System.Collections.IEnumerator coroutine) => Until(() => !coroutine.MoveNext());

	// The uploaded session's events: base64 of gzipped JSON.
	static JsonElement Events(string body)
	{
		var data = JsonDocument.Parse(body).RootElement.GetProperty("session_events").GetProperty("data").GetString();
		return JsonDocument.Parse(new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress)).RootElement;
	}

	static API Api(int port)
	{
		var api = new API("skyrisecity", "1.30.3", GameType.PERSONALITY, $"http://127.0.0.1:{port}/metrics");
		api.CreateSession("player1", "s1");
		return api;
	}

	[Fact]
	public void ApiUploadsLoggedEvents()
	{
		Headless.Reset();
		int port = FreePort();
		var got = new ConcurrentQueue<(string path, string body)>();
		using var server = Listen(port, got);
		var api = Api(port);
		api.Log(API.EVENT_GAME_START);
		api.Log(API.EVENT_LEVEL_SCORE, "level1", 42);
		var response = api.UploadSession();
		Until(() => response.isFinished);
		Assert.True(response.ok);
		var (path, body) = got.Single();
		Assert.Equal("/metrics/v1/upload_session/", path);
		var events = Events(body);
		Assert.Equal(new[] { "gamestart", "level_score" }, events.EnumerateArray().Select(e => e.GetProperty("event").GetString()));
		Assert.Equal(("level1", 42, 1), (events[1].GetProperty("level").GetString(), events[1].GetProperty("value").GetInt32(), events[1].GetProperty("id").GetInt32()));
	}

	[Fact]
	public void UploaderKeepsSessionUntilSent()
	{
		Headless.Reset();
		int port = FreePort();
		var dir = Directory.CreateTempSubdirectory().FullName;
		var api = Api(port);
		api.Log(API.EVENT_GAME_END);
		bool offline = false;
		var uploader = new SessionUploader(api, dir, null, () => offline = true);
		Run(uploader.UploadSession());
		Assert.Equal(SessionUploader.Result.ConnectivityError, uploader.uploadResult);
		Assert.True(offline);
		Assert.Single(Directory.GetFiles(dir));

		var got = new ConcurrentQueue<(string path, string body)>();
		using (Listen(port, got))
			Run(uploader.UploadSavedSessions());
		Assert.True(uploader.uploadSuccessful);
		Assert.Empty(Directory.GetFiles(dir));
		Assert.Equal("gameend", Events(got.Single().body)[0].GetProperty("event").GetString());
	}
}
