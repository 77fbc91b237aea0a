/*
 * Builds a reading topic at runtime from a set of text assets. Initialize uses the dungeon's
 * random source to pick one subject head, then adds a choice for each of its pages plus a Quit
 * choice. AddPage turns one asset into a child Topic whose TopicNodes hold the wrapped text as
 * pages, with an optional recipe reward and a Back choice to this topic. Asset names ending in _0,
 * _1 and so on form numbered series.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ProceduralTextTopic : Topic
{
    /// <summary>
    /// Wrapping width in characters; any longer line is cut into pieces of this length.
    /// </summary>
    public static int LINE_LENGTH = 60;
    /// <summary>
    /// A page is closed once its line count passes this value, so with the default of 16 a full
    /// page holds 17 lines.
    /// </summary>
    public static int LINES_PER_PAGE = 16;
    
    public List<TextAsset> textAssets;
    /// <summary>
    /// Assets that may start a reading: those whose name suffix after the last '_' is not a number,
    /// or is 0. The list is built on the first Initialize and reused after that.
    /// </summary>
    protected List<TextAsset> _subjectHeads;
    public string choicePrefix = string.Empty;

	public ProceduralTextTopic()
	{
		
	}
    
    public TextAsset GetTextAssetByName(string asset_name)
    {
        foreach (TextAsset asset in this.textAssets)
            if (asset.name == asset_name)
                return asset;
        return null;
    }
    
    public override void Initialize()
    {
        int dice_type;
        int token_start;
        string text_end;

        if (this._subjectHeads == null)
        {
            this._subjectHeads = new List<TextAsset>();
            foreach (TextAsset asset in this.textAssets)
            {
                token_start = asset.name.LastIndexOf("_");
                text_end = asset.name.Substring(token_start + 1);
                if (int.TryParse(text_end, out dice_type))
                {
                    if (dice_type == 0)
                        this._subjectHeads.Add(asset);
                }
                else
                    this._subjectHeads.Add(asset);
            }
        }

        TextAsset chosen_subject_head = Util.GetRandom(this._subjectHeads, Globals.GetInstance().GetDungeonRandom());

        token_start = chosen_subject_head.name.LastIndexOf("_");
        text_end = chosen_subject_head.name.Substring(token_start + 1);

        bool added_valid = false;

        // It has a subject
        if (int.TryParse(text_end, out dice_type))
        {
            // For a head such as "log_0" the prefix is "log_", and pages log_0, log_1 and log_2
            // are added in order until the first missing number ends the loop.
            string subject_head_prefix = chosen_subject_head.name.Substring(0, token_start) + "_";

            dice_type = 0;

            TextAsset sub_asset;
            do
            {
                sub_asset = GetTextAssetByName(subject_head_prefix + dice_type);
                if (sub_asset != null)
                {
                    TopicChoice choice = this.gameObject.AddComponent<TopicChoice>();
                    choice.choiceTopic = AddPage(sub_asset);
                    // The label uses the page's object name, which AddPage may have suffixed with
                    // " [ATTACHMENT]".
                    choice.choiceText = this.choicePrefix + choice.choiceTopic.gameObject.name;
                    added_valid = true;
                }
                    
                dice_type++;
            }
            while (sub_asset != null);
        }

        // Falls back to a single page for the head itself when its suffix is not a number or the
        // series yields no asset.
        if (!added_valid)
        {
            TopicChoice choice = this.gameObject.AddComponent<TopicChoice>();
            choice.choiceTopic = AddPage(chosen_subject_head);
            choice.choiceText = this.choicePrefix + choice.choiceTopic.gameObject.name;
        }


        TopicChoice topic_quit = this.gameObject.AddComponent<TopicChoice>();
        topic_quit.choiceText = "Quit";
    }
    
    public Topic AddPage(TextAsset asset)
    {
        GameObject new_topic_node = new GameObject();
        new_topic_node.transform.parent = this.transform;
        Util.InitializeTransform(new_topic_node);
        
        Topic new_topic = new_topic_node.AddComponent<Topic>();
        TopicNode node = new_topic_node.AddComponent<TopicNode>();
        
        int count = 0;
        string curr = string.Empty;
        bool has_title = false;
        string attachments = string.Empty;
        
        // The first line is the title; any text after a '|' in it names an attachment and is cut
        // from the title.
        foreach (string line in asset.text.Split('\n'))
        {
            if (!has_title)
            {
                string true_name = line.TrimEnd();
                if (true_name.Contains("|"))
                {
                    attachments = true_name.Substring(true_name.IndexOf("|") + 1);
                    true_name = true_name.Substring(0, true_name.IndexOf("|"));
                }
                new_topic_node.name = true_name;
                has_title = true;
            }
            else
            {
                string remain = line.TrimEnd();
                
                // With LINE_LENGTH 60, a 130-character line yields pieces of 60, 60 and 10
                // characters, each counted as one line.
                while (remain.Length > LINE_LENGTH)
                {
                    curr += remain.Substring(0, LINE_LENGTH) + '\n';
                    remain = remain.Substring(LINE_LENGTH).TrimEnd();
                    count++;
                    // Once the count passes LINES_PER_PAGE, the page text goes to the current node
                    // and a new TopicNode on the same object starts the next page.
                    if (count > LINES_PER_PAGE)
                    {
                        node.topicText = curr;
                        count = 0;
                        curr = string.Empty;
                        node = new_topic_node.AddComponent<TopicNode>();
                    }
                }
                curr += remain + '\n';
                count++;
                if (count > LINES_PER_PAGE)
                {
                    node.topicText = curr;
                    count = 0;
                    curr = string.Empty; 
                    node = new_topic_node.AddComponent<TopicNode>();
                }
            }
        }
        // A trailing node holding only blank text is destroyed, which also happens for an asset
        // with a title and no body.
        if (curr.Trim() != string.Empty)
        {
            node.topicText = curr;
        }
        else
            GameObject.Destroy(node);

        if (attachments != string.Empty)
        {
            Topic reward_node = null;

            // Only the "recipe:" form is handled, case-insensitively; the rest is trimmed and
            // matched against recipe names in lowercase.
            if (attachments.ToLower().StartsWith("recipe:"))
            {
                attachments = attachments.ToLower().Substring("recipe:".Length);
                foreach (CraftingRecipe recipe in Globals.GetInstance().recipes)
                {
                    if (recipe.name.ToLower() == attachments.Trim().ToLower())
                    {
                        GameObject reward_object = new GameObject("Reward");
                        // The reward sits under the last page node and moves back to this page's
                        // Topic.
                        reward_object.transform.parent = node.transform;
                        reward_node = reward_object.AddComponent<Topic>();
                        
                        RecipeNode recipe_node = reward_object.AddComponent<RecipeNode>();
                        recipe_node.recipe = recipe;
                        
                        TopicTransition trans = reward_object.AddComponent<TopicTransition>();
                        trans.topicDestinations = new List<Topic>();
                        trans.topicDestinations.Add(new_topic);
                        
                        break;
                    }
                }
            }
            
            // When no recipe matches there is no reward and no download choice.
            if (reward_node != null)
            {
                new_topic_node.name += " [ATTACHMENT]";
                TopicChoice choice = new_topic_node.AddComponent<TopicChoice>();
                choice.choiceText = "Download attachment";
                choice.choiceTopic = reward_node;
            }
        }
        
        TopicChoice choice_back = new_topic_node.AddComponent<TopicChoice>();
        choice_back.choiceText = "Back";
        choice_back.choiceTopic = this;
        
        return new_topic;
    }
}
