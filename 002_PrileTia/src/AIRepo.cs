/*
 * Parses an XML string into AIInfo records, each keyed by the "id" attribute of an AI element and
 * holding one behavior tree per Behavior child. Init registers Load and Update with RepoManager
 * under a repo ID. Load parses and then signals AppLoader.DBLoaded, while Update clears the shared
 * AIRepository before parsing again. Both go through InitText, which walks a single forward-only
 * XmlReader. _readBehaviorNode recurses on that same reader, so nested Node elements become nested
 * Children lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PrileTia.Nornelia.AI;

public static class AIRepo
{
    /// <summary>
    /// Shared by Load and Update. Dictionary.Add throws on a repeated key, so each AI id may appear
    /// only once in a parse.
    /// </summary>
    public static Dictionary<int, AIInfo> AIRepository = new Dictionary<int, AIInfo> ();

    public static void Init (int repoID, string path)
    {
        // The two nulls fill the Get and GetAll slots, so this repo only registers load and update
        // handlers.
        RepoManager.AddCallback (repoID, path, Load, null, null, Update);
    }

    public static void Load (int repoID, object data)
    {
        InitText (data);
        AppLoader.DBLoaded ();
    }

    public static void Update (int repoID, object data)
    {
        AIRepository.Clear ();
        InitText (data);
    }

    public static void InitText (object text)
    {
        XmlReader xmlInfo = XmlReader.Create (new StringReader ((string)text));

        // If the text has no AI element, nothing is added and the reader is simply closed.
        if (xmlInfo.ReadToDescendant ("AI")) {
            do {
                AIInfo info = new AIInfo ();
                info.behaviorTree = new List<AIBehaviorTreeInfo> ();

                if (xmlInfo.HasAttributes) {
                    #region AI attributes
                    if (xmlInfo.MoveToAttribute ("id")) {
                        info.id = Convert.ToInt32 (xmlInfo.Value);
                    }
                    // Returns the reader from the attribute to the AI element, so the
                    // ReadToDescendant below searches that element's children.
                    xmlInfo.MoveToElement ();
                    #endregion
                }

                if (xmlInfo.ReadToDescendant ("Behavior")) {
                    do {
                        AIBehaviorTreeInfo behavior = new AIBehaviorTreeInfo ();

                        if (xmlInfo.HasAttributes) {
                            #region Behavior attributes 
                            if (xmlInfo.MoveToAttribute ("name")) {
                                behavior.Name = xmlInfo.Value;
                            }
                            if (xmlInfo.MoveToAttribute ("enabled")) {
                                behavior.Enabled = Convert.ToBoolean (xmlInfo.Value);
                            }
                            if (xmlInfo.MoveToAttribute ("autorestart")) {
                                behavior.AutoRestart = Convert.ToBoolean (xmlInfo.Value);
                            }
                            xmlInfo.MoveToElement ();
                            #endregion
                        }

                        // The Behavior element's top-level Node elements become children of the
                        // tree's root node.
                        _readBehaviorNode (xmlInfo, ref behavior.RootNode.Children);
                        info.behaviorTree.Add (behavior);
                    } while (xmlInfo.ReadToNextSibling ("Behavior"));
                }
                // The AI is added only after all of its behaviors are read, so a throw partway
                // through leaves it out.
                AIRepository.Add (info.id, info);
            } while (xmlInfo.ReadToFollowing ("AI"));
        }
        xmlInfo.Close ();
    }

    /// <summary>
    /// Recurses on the shared reader, so each level reads only the Node elements under the current
    /// node.
    /// </summary>
    static void _readBehaviorNode (XmlReader reader, ref List<AINodeInfo> nodeList2)
    {
        if (reader.ReadToDescendant ("Node")) {
            do {
                AINodeInfo nodeInfo = new AINodeInfo ();
                if (reader.HasAttributes) {
                    if (reader.MoveToAttribute ("className")) {
                        nodeInfo.ClassName = reader.Value;
                    }
                    reader.MoveToElement ();

                    // Starts from the first attribute. Every attribute other than className
                    // goes into Data.
                    while (reader.MoveToNextAttribute ()) {
                        // The loop restarts at the first attribute, so className would be seen
                        // again without this check.
                        if (reader.Name != "className") {
                            nodeInfo.Data [reader.Name] = reader.Value;
                        }
                    }
                    reader.MoveToElement ();
                }
                // Children are read before this node is added, so every list keeps document order.
                _readBehaviorNode (reader, ref nodeInfo.Children);
                nodeList2.Add (nodeInfo);
            } while (reader.ReadToNextSibling ("Node"));
        }
    }
}
