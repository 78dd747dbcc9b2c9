/*
 * Builds a LevelsSet from an XML text resource. Each Episode element becomes one Episode with a
 * name, a background texture name and an unlock count, and each of its child nodes becomes a
 * OneLevel with button and scene ids. Within an episode, levels are chained through NextLevel in
 * document order.
 */
using System.Collections.Generic;
using System.Xml;

using UnityEngine;
using System.IO;
using System.Text;

public class LevelSetParser
{
    public static LevelsSet GetLevelSet(string _xmlResource)
    {
        LevelsSet levelsSet = new LevelsSet();
        List<Episode> episodes = new List<Episode>();


        TextAsset gameRoomData = (TextAsset)Resources.Load(_xmlResource);
        // The text is re-encoded as UTF-8 and loaded through a stream.
        byte[] byteArray = Encoding.UTF8.GetBytes(gameRoomData.text);
        MemoryStream responseMemStream = new MemoryStream(byteArray);
        XmlDocument xmlDoc = new XmlDocument();
        // With XmlResolver null, no external resources are fetched during Load.
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(responseMemStream);

        // GetElementsByTagName matches Episode elements at any depth.
        XmlNodeList listOfEpisodes = xmlDoc.GetElementsByTagName("Episode");
        foreach(XmlNode episode in listOfEpisodes)
        {
            string name = episode.Attributes["name"].Value;
            string background = episode.Attributes["texBackGround"].Value;
            int needToOpen;
            // A value that is not a number leaves needToOpen at 0.
            int.TryParse(episode.Attributes["needToOpen"].Value, out needToOpen);

            Episode newEpisode = new Episode();
            newEpisode.Name = name;
            newEpisode.TextureBackGroundName = background;
            newEpisode.NeedToOpen = needToOpen;
            newEpisode.Levels = new List<OneLevel>();
            foreach(XmlNode level in episode.ChildNodes)
            {
                // Every child node is read as a level, and a missing attribute throws here.
                string buttonId = level.Attributes["buttonId"].Value;
                string sceneId = level.Attributes["sceneId"].Value;


                newEpisode.Levels.Add(new OneLevel(){ 
                        ButtonId = buttonId, 
                        SceneId = sceneId});

                if(newEpisode.Levels.Count > 1)
                {
                    // Links the previous level to this one; the last level's NextLevel stays null,
                    // and episodes are not linked to one another.
                    newEpisode.Levels[newEpisode.Levels.Count - 2].NextLevel = newEpisode.Levels[newEpisode.Levels.Count - 1];
                }
            }
            episodes.Add(newEpisode);
        }

        levelsSet.Episodes = episodes;

        return levelsSet;
    }
}

public class LevelsSet
{
    public List<Episode> Episodes{get; set; }
}


public class Episode
{
    public string Name { get; set; }

    public string TextureBackGroundName {get; set;}

    public int NeedToOpen {get; set;}

    public List<OneLevel> Levels { get; set; }
}

public class OneLevel
{
    public OneLevel NextLevel { get; set; }

    public string ButtonId {get; set;}
    public string SceneId {get; set;}

    /// <summary>
    /// Not set by the parser, so this stays 0 after GetLevelSet.
    /// </summary>
    public int MaxScore { get; set; }
    public int RavelsCount { get; set; }

    
}
