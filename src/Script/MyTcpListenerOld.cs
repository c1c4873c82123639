/*
 * Moves and spins a cube from lines of six numbers read over TCP by a background thread started in
 * Start. Listen binds to inputIP on port 9999 and handles one client at a time. Each valid line
 * adds a position step to offset and adds its rotation to offsetR. Update, on the main thread,
 * applies both shared fields every frame. The GUI resets the cube and stops or restarts the thread
 * through mRunning.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Globalization;
using UnityEngine;
using System.Linq;
using System.Threading;

public class MyTcpListenerOld : MonoBehaviour
{
    bool mRunning;
    public GameObject cube;
    Thread mThread;
    TcpListener tcp_Listener;
    Vector3 offset;
    Vector3 offsetR;

    public int inputsNum = 6;
    string msg = string.Empty;   
    string inputIP = "127.0.0.1";

    // Start the listener in a new thread
    void Start()
    {
        // Position steps accumulate from the cube's placed position.
        offset = cube.transform.position; 

        mRunning=true;
        mThread = new Thread(Listen);
        mThread.Start();
        print("Thread done...");
    }

    public void stopListening()
    {
        mRunning = false;
    }

    // Update is called once per frame
    void Update()
    {
        cube.transform.position = offset;
        // offsetR is applied as Euler degrees on every frame, so it acts as a spin rate rather
        // than a one-time turn.
        cube.transform.Rotate(offsetR);
    }

    void Listen()
    {
        try
        {
            // Create listener on the entered address, port 9999.
            Int32 port = 9999;
            // inputIP is read only when the thread starts, so an edited address needs a Restart.
            IPAddress localAddr = IPAddress.Parse(inputIP);

            tcp_Listener = new TcpListener(localAddr, port);
            tcp_Listener.Start();
            print("Server Start");
            while (mRunning)
            {
                // if there is no data, wait
                if (tcp_Listener.Pending() == false)
                {
                    // The short sleep lets the loop recheck mRunning about every 100 ms while no
                    // client is waiting.
                    Thread.Sleep(100);
                    Debug.Log("TCP Pending");
                }
                else
                {
                    print("1");
                    TcpClient client = tcp_Listener.AcceptTcpClient();
                    print("2");
                    NetworkStream ns = client.GetStream();
                    print("3");
                    StreamReader reader = new StreamReader(ns);
                    print("4");
                    Debug.Log("Thread is "+ Thread.CurrentThread.IsAlive);
                    // ReadLine blocks, so a cleared mRunning is noticed only after the next line
                    // or a disconnect.
                    while (Thread.CurrentThread.IsAlive && mRunning)
                    {
                        msg = reader.ReadLine();
                        // assume msg is 0.2 0.03 0.04 10 20 30, that the first 3 numbers are position offset, and the following are rotation to add
                        // 0, 2.2, -5, 0, 0, 0
                        if (msg == null)
                            break;
                        if (msg != null && msg.Length > 0)
                        {
                            char[] delimiterChars = { ' ', ',', ':', '\t' };
                            // Spaces, commas, colons and tabs all separate tokens, and empty
                            // entries are dropped, so "0, 2.2, -5, 0, 0, 0" gives six tokens.
                            string[] res = msg.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            // A line is used only if it has exactly inputsNum tokens and all of
                            // them parse; otherwise both fields stay unchanged.
                            if (res.Length == inputsNum && res.All(s => float.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out _)))
                            {
                                float x = float.Parse(res[0], CultureInfo.InvariantCulture.NumberFormat);
                                float y = float.Parse(res[1], CultureInfo.InvariantCulture.NumberFormat);
                                float z = float.Parse(res[2], CultureInfo.InvariantCulture.NumberFormat);
                                float rx = float.Parse(res[3], CultureInfo.InvariantCulture.NumberFormat);
                                float ry = float.Parse(res[4], CultureInfo.InvariantCulture.NumberFormat);
                                float rz = float.Parse(res[5], CultureInfo.InvariantCulture.NumberFormat);

                                // Example: offset (0, 1.6, 0) plus 0.2 0.03 0.04 gives (0.2, 1.63,
                                // 0.04).
                                offset = offset + new Vector3(x, y, z);
                                // The rotation rate accumulates: after two lines each with rx 10,
                                // Update turns the cube 20 degrees about x every frame. A
                                // disconnect does not clear it; only Reset Position does.
                                offsetR = offsetR + new Vector3(rx, ry, rz);
                            }
                        }

                        print(msg);
                    }
                    reader.Close();
                    client.Close();
                }
            }
        }
        catch (ThreadAbortException)
        {
            print("exception");
        }
        finally
        {
            mRunning = false;
            // The finally block runs on a normal exit or an abort, freeing the port for a later
            // Restart.
            tcp_Listener.Stop();
            Debug.Log("TCP finally stopped");
        }
    }

    private void OnGUI()
    {
        inputIP = GUI.TextField(new Rect(10, 105, 100, 20), inputIP, 25);
        if (GUI.Button(new Rect(10, 10, 100, 30), "Reset Position"))
        {
            Debug.Log("Reset Position");
            offset = new Vector3(0f, 1.6f, 0f);
            offsetR = new Vector3(0f, 0f, 0f);
            cube.transform.position = offset;
            cube.transform.rotation = Quaternion.identity;
        }
        if (GUI.Button(new Rect(10, 45, 100, 30), "Stop"))
        {
            mRunning = false;            
            // The thread gets up to 500 ms to finish before it is aborted.
            mThread.Join(500);  // wait for the listener thread
            mThread.Abort();
            tcp_Listener.Stop();
        }
        // Restart only starts a new thread once the previous one is no longer alive.
        if (GUI.Button(new Rect(10, 75, 100, 30), "Restart") && !mThread.IsAlive)
        {
            mRunning = true;
            mThread = new Thread(Listen);
            mThread.Start();
            print("Thread restarts...");
        }
    }

    private void OnApplicationQuit()
    {
        // Quitting stops the thread in the same way as the Stop button, and Listen's finally block
        // stops the listener.
        stopListening();
        mThread.Join(500);
        mThread.Abort();
    }
}
