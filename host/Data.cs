// The host's scene data: the plainest working values of the data arrays and lists that the code
// indexes, read from how the code uses them.
using System.Linq;
using UnityEngine;

public static partial class Host
{
    static void Data(int index)
    {
        if (index == 0) return;
        GameManager gm = (GameManager)Script(nameof(GameManager));
        // SpawnCities draws a name for each of the 48 cities and never the last one.
        gm.names = Enumerable.Range(1, 49).Select(i => "City " + i).ToList();
        gm.shortcuts = Enumerable.Range(1, 49).Select(i => "C" + i).ToList();
    }
}
