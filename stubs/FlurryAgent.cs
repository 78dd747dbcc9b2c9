// Stand-in for the FlurryAgent analytics plugin: it prints each event instead of sending it.
using System;
using System.Collections.Generic;
using System.Linq;

public class FlurryAgent
{
    private static FlurryAgent mInstance;

    public static FlurryAgent Instance
    {
        get { return mInstance ?? (mInstance = new FlurryAgent()); }
    }

    public void onStartSession()
    {
        Console.WriteLine("Flurry: session started");
    }

    public void logEvent(string _name)
    {
        Console.WriteLine("Flurry: " + _name);
    }

    public void logEvent(string _name, Dictionary<string, string> _parameters)
    {
        Console.WriteLine("Flurry: " + _name + " {" + string.Join(", ", _parameters.Select(p => p.Key + "=" + p.Value)) + "}");
    }
}
