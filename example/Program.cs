// Does the loader's and the game's part: loads the mod into the item database, then for each save
// id spawns a loose engine and a complete van and starts their Diesel_i6 as Unity would.
using UnityEngine;
using UnityEngine.UI;
using Diesel = LandaRix.LandaRix.Diesel_i6;

if (args.Length < 2 || !args.All(arg => int.TryParse(arg, out _)))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- WORLDSEED SAVEID...");
    return 1;
}

mainscript.M.seed = int.Parse(args[0]);
var mod = new LandaRix.LandaRix();
if (mod.LoadInDB)
    mod.dbLoad();

foreach (int id in args.Skip(1).Select(int.Parse))
    foreach (var (kind, item) in new[] { ("loose", itemdatabase.d.gbus02engine), ("van", itemdatabase.d.gbus02full) })
    {
        GameObject spawned = UnityEngine.Object.Instantiate(item);
        spawned.GetComponentInChildren<tosaveitemscript>().idInSave = id;
        foreach (Diesel diesel in spawned.GetComponentsInChildren<Diesel>())
        {
            diesel.Start();
            if (diesel.model == null)
            {
                Console.WriteLine($"{id} {kind}: stock");
                continue;
            }
            string Label(string node) => diesel.model.transform.Find(node).GetComponentInChildren<Text>().text;
            Console.WriteLine($"{id} {kind}: {Label("Litre")} {Label("ID")}, maxNm {diesel.engine.maxNm}, scale {diesel.transform.localScale.x}");
            diesel.ApplySounds(diesel.engine, "Sounds");
            Console.WriteLine($"{id} {kind}: SMotor is now {diesel.engine.SMotor.name}");
        }
    }
return 0;
