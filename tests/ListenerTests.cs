/*
 * Each test builds a Scene for one of the two scripts, waits in Connect until the script accepts
 * on port 9999, sends newline-ended lines of six numbers, and runs frames until the cube reaches
 * the expected position. Dispose quits the scene after every test, so the next test's script can
 * take the port again. Where the two scripts differ, the expected value is chosen by script name.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// Each test runs one script in a scene, as the player does; they share port 9999, one after another.
public class ListenerTests : IDisposable
{
    Scene scene;

    public void Dispose() => scene?.Quit();

    static TcpClient Connect(string ip = "127.0.0.1")
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            // A refused connection is retried every 20 ms; once 5000 ms have passed, the filter is
            // false and the SocketException reaches the test.
            try { return new TcpClient(ip, 9999); }
            catch (SocketException) when (watch.ElapsedMilliseconds < 5000) { Thread.Sleep(20); }
        }
    }

    static void Send(TcpClient client, string lines)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(lines);
        client.GetStream().Write(bytes, 0, bytes.Length);
    }

    // Runs frames until done, for at most five seconds.
    void Until(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < 5000)
        {
            scene.Frame();
            Thread.Sleep(10);
        }
        // Checked again after the loop, so a timeout fails the test instead of returning quietly.
        Assert.True(done());
    }

    bool Near(float x, float y, float z)
    {
        var position = scene.cube.transform.position;
        return Math.Abs(position.x - x) < 1e-4 && Math.Abs(position.y - y) < 1e-4 && Math.Abs(position.z - z) < 1e-4;
    }

    // Degrees that one frame turns the cube about z, the only axis these tests turn it about.
    double Turn()
    {
        // A turn only about z gives the quaternion (0, 0, sin(θ/2), cos(θ/2)), so twice atan2(z,
        // w) is θ in degrees.
        Func<double> angle = () => 2 * Math.Atan2(scene.cube.transform.rotation.z, scene.cube.transform.rotation.w) * 180 / Math.PI;
        double before = angle();
        scene.Frame();
        // Wraps the difference into [-180, 180): before 170 and after -170 gives -340, and (-340 +
        // 540) % 360 - 180 is 20.
        return ((angle() - before) % 360 + 540) % 360 - 180;
    }

    [Theory, InlineData("MyTcpListener"), InlineData("MyTcpListenerOld")]
    public void PoseLinesMoveAndTurnTheCube(string script)
    {
        scene = new Scene(script);
        using (var client = Connect())
        {
            // Fields may be split by commas, colons and tabs as well as spaces; starting from (0,
            // 1.6, 0), the two offsets add up to (1.5, 3.1, -2).
            Send(client, "0.5 1 -2 0 0 10\n1,0.5:0\t0 0 20\n");
            Until(() => Near(1.5f, 3.1f, -2f));
            Assert.Equal(script == "MyTcpListener" ? -20 : 30, Turn(), 0.01);
        }
    }

    [Theory, InlineData("MyTcpListener"), InlineData("MyTcpListenerOld")]
    public void OtherLinesMoveNothing(string script)
    {
        scene = new Scene(script);
        using (var client = Connect())
        {
            Send(client, "0 0 1 0 0 10\n");
            Until(() => Near(0f, 1.6f, 1f));
            // A line of three numbers, an empty line and a line with a non-number; the cube must
            // not move, as the next wait expects z of exactly 2.
            Send(client, "7 7 7\n\n0 0 1 0 0 x\n");
            if (script == "MyTcpListener")
                Until(() => Math.Abs(Turn()) < 0.01);
            Send(client, "0 0 1 0 0 0\n");
            Until(() => Near(0f, 1.6f, 2f));
            Assert.Equal(script == "MyTcpListener" ? 0 : 10, Turn(), 0.01);
        }
    }

    [Theory, InlineData("MyTcpListener"), InlineData("MyTcpListenerOld")]
    public void ResetPositionPutsTheCubeBack(string script)
    {
        scene = new Scene(script);
        using (var client = Connect())
        {
            Send(client, "1 1 1 0 0 10\n");
            Until(() => Near(1f, 2.6f, 1f));
            scene.Frame(clicked: "Reset Position");
            for (int i = 0; i < 5; i++)
                scene.Frame();
            Assert.True(Near(0f, 1.6f, 0f));
            Assert.Equal(1, scene.cube.transform.rotation.w, 1e-4);
        }
    }

    [Theory, InlineData("MyTcpListener"), InlineData("MyTcpListenerOld")]
    public void StopClosesThePort(string script)
    {
        scene = new Scene(script);
        // A connection that succeeds shows that the listener is up before Stop is clicked.
        Connect().Close();
        scene.Frame(clicked: "Stop");
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 9999));
    }

    [Theory, InlineData("MyTcpListener"), InlineData("MyTcpListenerOld")]
    public void RestartListensOnTheTypedAddress(string script)
    {
        scene = new Scene(script);
        Connect().Close();
        scene.Frame(clicked: "Restart");
        scene.Frame(clicked: "Stop");
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 9999));
        // The address is typed in one frame and Restart clicked in the next, so Restart reads the
        // field's new text.
        scene.Frame(typed: "127.0.0.2");
        scene.Frame(clicked: "Restart");
        using (var client = Connect("127.0.0.2"))
        {
            Send(client, "1 0 0 0 0 0\n");
            Until(() => Near(1f, 1.6f, 0f));
        }
    }

    [Theory, InlineData("MyTcpListener"), InlineData("MyTcpListenerOld")]
    public void QuitEndsTheListener(string script)
    {
        scene = new Scene(script);
        Connect().Close();
        scene.Quit();
        // Start succeeding here shows that Quit has let go of port 9999.
        var listener = new TcpListener(IPAddress.Loopback, 9999);
        listener.Start();
        listener.Stop();

        scene = new Scene(script);
        using (var client = Connect())
        {
            Send(client, "1 0 0 0 0 0\n");
            Until(() => Near(1f, 1.6f, 0f));
            scene.Quit();
            // Polls until a connection is refused, for at most five seconds.
            var watch = Stopwatch.StartNew(); // the listener ends once its aborted read returns
            while (watch.ElapsedMilliseconds < 5000)
                try { new TcpClient("127.0.0.1", 9999).Close(); Thread.Sleep(20); }
                catch (SocketException) { return; }
            Assert.Fail("still listening after quit");
        }
    }
}
