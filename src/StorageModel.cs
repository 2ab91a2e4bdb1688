/*
 * Stores rover designs, gallery rovers and gallery images for each player in PlayerPrefs as JSON
 * strings, under keys built from a player id and a rover name. Two name lists per player, one for
 * saved rovers and one for gallery rovers, act as indexes: HasRover and RemoveAllRovers only see
 * rovers whose names are in these lists. The save methods write rover data but never touch the
 * lists, so callers must also call AddRoverName or AddGalleryRoverName. Saving gathers every part
 * connected to a CentralUnit into a SerializableRover. Loading runs a coroutine on the GameHandler
 * that rebuilds the parts through RoverBuilder in a fixed order, with frame and physics waits in
 * between.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

public static class StorageModel
{
    /// <summary>
    /// In these formats {0} is the player and {1} the rover name, so player "p1" and rover "Buggy"
    /// give "player_p1_rover_Buggy_key". Saved and gallery rovers use different formats, so the
    /// same name can exist in both without the keys colliding.
    /// </summary>
    private const string _roverKeyFormat = "player_{0}_rover_{1}_key";
    private const string _galleryRoverKeyFormat = "player_{0}_gallery_rover_{1}";
    private const string _galleryImageKeyFormat = "player_{0}_gallery_image_{1}";

    /// <summary>
    /// Each of these keys holds one JSON-serialized SerializableRoverNames per player, listing the
    /// names that the per-rover keys above are indexed by.
    /// </summary>
    private const string _roverNamesKeyFormat = "player_{0}_rovernames_key";
    private const string _galleryRoverNamesKeyFormat = "player_{0}_gallery_rovernames_key";

    private const string _latestRoverKeyFormat = "player_{0}_latest_rover_key";

    // player

    public static bool HasRover(string player, string name)
    {
        var roverNames = GetRoverNames(player);
        var hasRover = roverNames.Contains(name);
        var roverJson = PlayerPrefs.GetString(string.Format(_roverKeyFormat, player, name));
        // A rover counts as present only if its name is in the list and its stored string is
        // longer than three characters. GetString returns an empty string for a missing key, so an
        // unlisted or unsaved rover gives false.
        return !string.IsNullOrEmpty(roverJson) && roverJson.Length > 3 && hasRover;
    }

    public static List<string> GetRoverNames(string player)
    {
        // A missing key reads as an empty string, so a player with no saved names gets a new empty
        // list. Each call returns a new list, so callers can change it freely; nothing is stored
        // until it is written back.
        var json = PlayerPrefs.GetString(string.Format(_roverNamesKeyFormat, player));
        if (!string.IsNullOrEmpty(json))
        {
            var roverNames = JsonUtility.FromJson<SerializableRoverNames>(json);
            if (roverNames != null && roverNames.Names != null)
            {
                return roverNames.Names.ToList();
            }
        }

        return new List<string>();
    }

    /// <summary>
    /// Same as GetRoverNames, but it reads the gallery list key.
    /// </summary>
    public static List<string> GetGalleryRoverNames(string player)
    {
        var json = PlayerPrefs.GetString(string.Format(_galleryRoverNamesKeyFormat, player));
        if (!string.IsNullOrEmpty(json))
        {
            var roverNames = JsonUtility.FromJson<SerializableRoverNames>(json);
            if (roverNames != null && roverNames.Names != null)
            {
                return roverNames.Names.ToList();
            }
        }

        return new List<string>();
    }

    /// <summary>
    /// Reads both name lists before deleting anything, because the list keys are removed last and
    /// their names are needed to find the per-rover keys. Keys for rovers whose names are not
    /// listed are left in place, and PlayerPrefs.Save is not called here.
    /// </summary>
    public static void RemoveAllRovers(string player)
    {
        var roverNames = GetRoverNames(player);
        var galleryRoverNames = GetGalleryRoverNames(player);

        foreach (var name in roverNames)
        {
            var roverKey = string.Format(_roverKeyFormat, player, name);
            if (PlayerPrefs.HasKey(roverKey))
            {
                PlayerPrefs.DeleteKey(roverKey);
            }
        }

        foreach (var name in galleryRoverNames)
        {
            var imageKey = string.Format(_galleryImageKeyFormat, player, name);
            var roverKey = string.Format(_galleryRoverKeyFormat, player, name);

            if (PlayerPrefs.HasKey(imageKey))
            {
                PlayerPrefs.DeleteKey(imageKey);
            }

            if (PlayerPrefs.HasKey(roverKey))
            {
                PlayerPrefs.DeleteKey(roverKey);
            }
        }

        var roverNamesKey = string.Format(_roverNamesKeyFormat, player);
        var galleryRoverNamesKey = string.Format(_galleryRoverNamesKeyFormat, player);

        if (PlayerPrefs.HasKey(roverNamesKey))
        {
            PlayerPrefs.DeleteKey(roverNamesKey);
        }

        if (PlayerPrefs.HasKey(galleryRoverNamesKey))
        {
            PlayerPrefs.DeleteKey(galleryRoverNamesKey);
        }
    }

    public static void AddRoverName(string player, string name)
    {
        // Null or empty names are ignored. There is no duplicate check, so adding an existing name
        // stores it twice.
        if (!string.IsNullOrEmpty(name))
        {
            var roverNames = GetRoverNames(player);
            roverNames.Add(name);

            // Re-sorts the whole list on each add with the default string comparer, so ["b","c"]
            // plus "a" is stored as ["a","b","c"].
            roverNames = roverNames.OrderBy(n => n).ToList();

            var roverNamesCollection = new SerializableRoverNames()
            {
                Names = roverNames.ToArray()
            };

            PlayerPrefs.SetString(string.Format(_roverNamesKeyFormat, player), JsonUtility.ToJson(roverNamesCollection));
        }
    }

    /// <summary>
    /// Unlike AddRoverName, this keeps names in insertion order and does not sort them. It also has
    /// no duplicate check.
    /// </summary>
    public static void AddGalleryRoverName(string player, string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            var roverNames = GetGalleryRoverNames(player);
            roverNames.Add(name);

            var roverNamesCollection = new SerializableRoverNames()
            {
                Names = roverNames.ToArray()
            };

            PlayerPrefs.SetString(string.Format(_galleryRoverNamesKeyFormat, player), JsonUtility.ToJson(roverNamesCollection));
        }
    }

    public static void RemoveGalleryRover(string player, string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            var roverNames = GetGalleryRoverNames(player);
            if (roverNames.Contains(name))
            {
                // List.Remove drops only the first occurrence, so if a name appears twice, one
                // copy stays listed while both of its data keys are deleted.
                roverNames.Remove(name);

                PlayerPrefs.DeleteKey(string.Format(_galleryRoverKeyFormat, player, name));
                PlayerPrefs.DeleteKey(string.Format(_galleryImageKeyFormat, player, name));
            }

            // The list is written back even when the name was not found, which rewrites it
            // unchanged.
            var roverNamesCollection = new SerializableRoverNames()
            {
                Names = roverNames.ToArray()
            };

            PlayerPrefs.SetString(string.Format(_galleryRoverNamesKeyFormat, player), JsonUtility.ToJson(roverNamesCollection));
        }
    }

    public static string GetRoverJson(CentralUnit central)
    {
        var structure = central.FindConnections();
        // Each part kind is picked out by runtime type from the connected structure. A connected
        // part that matches none of these ten types is left out of the JSON.
        var beams = structure.Where(p => p is Beam).Cast<Beam>().ToArray();
        var bearings = structure.Where(p => p is Bearing).Cast<Bearing>().ToArray();
        var tires = structure.Where(p => p is Tire).Cast<Tire>().ToArray();
        var springs = structure.Where(p => p is Spring).Cast<Spring>().ToArray();
        var hydraulics = structure.Where(p => p is Hydraulic).Cast<Hydraulic>().ToArray();
        var rods = structure.Where(p => p is Rod).Cast<Rod>().ToArray();
        var motors = structure.Where(p => p is Motor).Cast<Motor>().ToArray();
        var links = structure.Where(p => p is Link).Cast<Link>().ToArray();
        var steerings = structure.Where(p => p is Steering).Cast<Steering>().ToArray();
        var rotors = structure.Where(p => p is Rotor).Cast<Rotor>().ToArray();

        var rover = new SerializableRover(
            central,
            beams,
            bearings,
            tires,
            springs,
            hydraulics,
            rods,
            motors,
            links,
            steerings,
            rotors);

        return JsonUtility.ToJson(rover);
    }

    /// <summary>
    /// Writes the JSON and flushes it to disk with PlayerPrefs.Save. It returns the JSON, or null
    /// when the filename is null or empty, in which case nothing is written. It does not add the
    /// name to the rover list.
    /// </summary>
    public static string SaveRover(string player, string filename, string json)
    {
        if (!string.IsNullOrEmpty(filename))
        {
            PlayerPrefs.SetString(string.Format(_roverKeyFormat, player, filename), json);
            PlayerPrefs.Save();
            return json;
        }

        return null;
    }

    public static string SaveRover(string player, string filename, CentralUnit central)
    {
        if (!string.IsNullOrEmpty(filename))
        {
            var roverJson = GetRoverJson(central);
            return SaveRover(player, filename, roverJson);
        }

        return null;
    }

    /// <summary>
    /// Saves under the gallery key and returns the JSON, or null for an empty filename. The gallery
    /// name list is left to AddGalleryRoverName.
    /// </summary>
    public static string SaveRoverToGallery(string player, string filename, CentralUnit central)
    {
        if (!string.IsNullOrEmpty(filename))
        {
            var roverJson = GetRoverJson(central);
            PlayerPrefs.SetString(string.Format(_galleryRoverKeyFormat, player, filename), roverJson);
            PlayerPrefs.Save();

            return roverJson;
        }

        return null;
    }

    /// <summary>
    /// The image data string is stored unchanged inside a SerializableImage JSON object together
    /// with its width and height. Any exception during serialization or storage turns into a false
    /// result.
    /// </summary>
    public static bool SaveRoverImageToGallery(string player, string filename, string data, int width, int height)
    {
        try
        {
            var serializableImage = new SerializableImage();
            serializableImage.Width = width;
            serializableImage.Height = height;
            serializableImage.Data = data;
            PlayerPrefs.SetString(
                string.Format(_galleryImageKeyFormat, player, filename),
                JsonUtility.ToJson(serializableImage));
            PlayerPrefs.Save();
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null both when no image is stored under the key and when reading or parsing throws.
    /// </summary>
    public static SerializableImage LoadRoverImageFromGallery(string player, string filename)
    {
        try
        {
            var key = string.Format(_galleryImageKeyFormat, player, filename);
            if (PlayerPrefs.HasKey(key))
            {
                return JsonUtility.FromJson<SerializableImage>(PlayerPrefs.GetString(key));
            }

            return null;
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The static class cannot run coroutines itself, so the load runs on the GameHandler. This
    /// method returns at once, the rover is built over later frames, and the callback marks when
    /// building is finished.
    /// </summary>
    public static void LoadRoverFromGallery(string player, RoverBuilder builder, string filename, GameHandler game, System.Action callback = null)
    {
        var json = PlayerPrefs.GetString(string.Format(_galleryRoverKeyFormat, player, filename));
        if (json != null)
        {
            game.StartCoroutine(DoLoadRover(json, builder, game, callback));
        }
    }

    public static void LoadRover(string json, RoverBuilder builder, GameHandler game, System.Action callback = null)
    {
        game.StartCoroutine(DoLoadRover(json, builder, game, callback));
    }

    public static void LoadRover(string player, RoverBuilder builder, string filename, GameHandler game, System.Action callback = null)
    {
        var json = PlayerPrefs.GetString(string.Format(_roverKeyFormat, player, filename));
        if (json != null)
        {
            game.StartCoroutine(DoLoadRover(json, builder, game, callback));
        }
    }

    /// <summary>
    /// Parts are built in three stages: beams, rods and links first; then, after a 0.2 second pause
    /// and the end of a frame, the central unit; then, after another frame end and a physics step,
    /// the jointed parts (bearings, springs, hydraulics, motors, rotors, steerings and tires). The
    /// callback runs only if the JSON parses to a rover.
    /// </summary>
    private static IEnumerator DoLoadRover(string json, RoverBuilder builder, GameHandler game, System.Action callback = null)
    {
        var rover = JsonUtility.FromJson<SerializableRover>(json);
        if (rover != null)
        {
            // Each group is checked for null separately, so JSON that lacks some groups still
            // builds the groups it has.
            if (rover.Beams != null)
            {
                foreach (var beam in rover.Beams)
                {
                    builder.BeamBuilder.FromSerializable(beam);
                }
            }

            if (rover.Rods != null)
            {
                foreach (var rod in rover.Rods)
                {
                    builder.RodBuilder.FromSerializable(rod);
                }
            }

            if (rover.Links != null)
            {
                foreach (var link in rover.Links)
                {
                    builder.LinkBuilder.FromSerializable(link);
                }
            }

            yield return new WaitForSeconds(0.2f);
            yield return new WaitForEndOfFrame();

            // Both branches wait in the same way, and the builder is given a central unit even
            // when it is null, so later stages always start after the same frame and physics-step
            // boundary.
            if (rover.CentralUnit != null)
            {
                builder.SetCentralUnit(rover.CentralUnit);
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
            }
            else
            {
                builder.SetCentralUnit(null);
                yield return new WaitForEndOfFrame();
                yield return new WaitForFixedUpdate();
            }

            if (rover.Bearings != null)
            {
                foreach (var bearing in rover.Bearings)
                {
                    builder.BearingBuilder.FromSerializable(bearing);
                }
            }

            if (rover.Springs != null)
            {
                foreach (var spring in rover.Springs)
                {
                    builder.SpringBuilder.FromSerializable(spring);
                }
            }

            if (rover.Hydraulics != null)
            {
                foreach (var hydraulic in rover.Hydraulics)
                {
                    builder.HydraulicBuilder.FromSerializable(hydraulic);
                }
            }

            if (rover.Motors != null)
            {
                foreach (var motor in rover.Motors)
                {
                    builder.MotorBuilder.FromSerializable(motor);
                }
            }

            if (rover.Rotors != null)
            {
                foreach (var rotor in rover.Rotors)
                {
                    builder.RotorBuilder.FromSerializable(rotor);
                }
            }

            if (rover.Steerings != null)
            {
                foreach (var steering in rover.Steerings)
                {
                    builder.SteeringBuilder.FromSerializable(steering);
                }
            }

            if (rover.Tires != null)
            {
                foreach (var tire in rover.Tires)
                {
                    builder.TireBuilder.FromSerializable(tire);
                }
            }

            // Runs after every part group has been created, so it sees the complete rover before
            // the callback fires.
            builder.CheckJoints(1f, null);

            if (callback != null)
            {
                callback();
            }
        }
    }
}
