/*
 * Builds a check-box tree of sample configuration items under four fixed group nodes and reports
 * which items are checked. The constructor clears the TreeView, adds the groups, places each item
 * by its group number and hooks AfterCheck. Checking a group copies its state to every child.
 * Checking a child marks the group as checked when any sibling is checked. Every check change
 * raises OnSelectedItemsChangedEvent, and SelectedConfigurationItems gathers the checked items
 * from the flat node list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galdetor.Configuration;
using Galdetor.Data;
using Galdetor.Language;
using Galdetor.Model;

namespace Galdetor.Gui.Component
{
    public class ConfigurationTreeControl
    {
        public event EventHandler OnSelectedItemsChangedEvent;

        /// <summary>
        /// Walks the flat list, so items come back in the order they were created from the
        /// configuration models, not in tree order.
        /// </summary>
        public List<ConfigurationItem> SelectedConfigurationItems
        {
            get
            {
                var configurationItems = new List<ConfigurationItem>();
                foreach (var configurationTreeNode in configurationTreeNodes)
                {
                    if (configurationTreeNode.Checked)
                    {
                        configurationItems.Add(configurationTreeNode.ConfigurationItem);
                    }
                }
                return configurationItems;
            }
        }


        /// <summary>
        /// Checks each group recursively and is true as soon as any group or item is checked.
        /// </summary>
        public bool HasSelectedItems
        {
            get
            {
                foreach (TreeNode rootNode in configurationTreeView.Nodes)
                {
                    if (HasSelectedNodes(rootNode))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private readonly LanguageDictionary languageDictionary;

        private readonly TreeView configurationTreeView;
        /// <summary>
        /// Holds every created item node, including nodes whose group number matched no tree group.
        /// </summary>
        private readonly List<ConfigurationTreeNode> configurationTreeNodes = new List<ConfigurationTreeNode>();
        private readonly TreeNode statusTreeNode = new TreeNode();
        private readonly TreeNode percentageTreeNode = new TreeNode();
        private readonly TreeNode temperatureTreeNode = new TreeNode();
        private readonly TreeNode boolTreeNode = new TreeNode();

        /// <summary>
        /// Kept so the same delegate can be detached and re-attached while child or group checks
        /// are set in code.
        /// </summary>
        private readonly TreeViewEventHandler afterCheckedHandler;

        public ConfigurationTreeControl(LanguageDictionary languageDictionary,
                                        ModelCache modelCache,
                                        TreeView configurationTreeView)
        {
            this.languageDictionary = languageDictionary;
            this.configurationTreeView = configurationTreeView;

            // initialize treeview
            configurationTreeView.Nodes.Clear();
            configurationTreeView.Nodes.Add(statusTreeNode);
            configurationTreeView.Nodes.Add(temperatureTreeNode);
            configurationTreeView.Nodes.Add(percentageTreeNode);
            configurationTreeView.Nodes.Add(boolTreeNode);
            statusTreeNode.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_STATUS);
            temperatureTreeNode.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_GROUP1);
            percentageTreeNode.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_GROUP2);
            boolTreeNode.Text = languageDictionary.GetText(DICTIONARY_TAG.TEXT_GROUP3);

            foreach (var configurationModel in modelCache.GetConfigurationModels(
                ModelIdentifier.SAMPLE))
            {
                foreach (var configurationItem in configurationModel.ConfigurationItems)
                {
                    // store tree node in list
                    var treeNode = new ConfigurationTreeNode(configurationItem);
                    configurationTreeNodes.Add(treeNode);

                    // add tree node to tree structure
                    if (configurationItem.GroupNbr == 0)
                    {
                        // Group number 0 goes under the status node. Other numbers are cast to
                        // SampleType, and a number matching none of the three cases leaves the
                        // node in the list but out of the tree.
                        statusTreeNode.Nodes.Add(treeNode);
                    }
                    else
                    {
                        switch ((SampleType) configurationItem.GroupNbr)
                        {
                            case SampleType.TEMPERATURE:
                                temperatureTreeNode.Nodes.Add(treeNode);
                                break;
                            case SampleType.PERCENTAGE:
                                percentageTreeNode.Nodes.Add(treeNode);
                                break;
                            case SampleType.BOOLEAN:
                                boolTreeNode.Nodes.Add(treeNode);
                                break;
                        }
                    }
                }
            }
            configurationTreeView.ExpandAll();

            // add handler
            afterCheckedHandler = configurationTreeView_AfterCheck;
            configurationTreeView.AfterCheck += afterCheckedHandler;
        }

        /// <summary>
        /// Depth-first search that stops at the first checked descendant.
        /// </summary>
        private bool HasSelectedNodes(TreeNode treeNode)
        {
            var hasSelection = treeNode.Checked;
            if (treeNode.Nodes.Count > 0)
            {
                foreach (TreeNode childTreeNode in treeNode.Nodes)
                {
                    if (HasSelectedNodes(childTreeNode))
                    {
                        hasSelection = true;
                        break;
                    }
                }
            }
            return hasSelection;
        }

        /// <summary>
        /// Detaches the handler so that setting children does not call SetCheckRootNode midway.
        /// Example: unchecking a group with two checked items would otherwise recheck the group
        /// while the second item is still checked.
        /// </summary>
        private void SetCheckChildNodes(TreeNode rootNode)
        {
            configurationTreeView.AfterCheck -= afterCheckedHandler;

            foreach (TreeNode node in rootNode.Nodes)
            {
                if (node.Checked != rootNode.Checked)
                {
                    node.Checked = rootNode.Checked;
                }
            }

            configurationTreeView.AfterCheck += afterCheckedHandler;
        }

        /// <summary>
        /// The group is checked if at least one child is checked, so unchecking the last checked
        /// item unchecks the group. The handler is detached so this change does not cascade to
        /// every child through SetCheckChildNodes.
        /// </summary>
        private void SetCheckRootNode(TreeNode rootNode)
        {
            configurationTreeView.AfterCheck -= afterCheckedHandler;

            var shouldCheck = false;
            foreach (TreeNode node in rootNode.Nodes)
            {
                if (node.Checked)
                {
                    shouldCheck = true;
                    break;
                }
            }
            rootNode.Checked = shouldCheck;

            configurationTreeView.AfterCheck += afterCheckedHandler;
        }

        private void configurationTreeView_AfterCheck(object sender, TreeViewEventArgs treeViewEventArgs)
        {
            // check or uncheck child nodes
            var checkedNode = treeViewEventArgs.Node;
            // Group nodes are recognised by reference. All other nodes are items one level down,
            // so their Parent is a group.
            if( checkedNode == statusTreeNode ||
                checkedNode == percentageTreeNode ||
                checkedNode == temperatureTreeNode ||
                checkedNode == boolTreeNode)
            {
                SetCheckChildNodes(checkedNode);
            }
            else
            {
                SetCheckRootNode(checkedNode.Parent);
            }

            // call registered action
            OnSelectedItemsChangedEvent(this, null);
        }
    }

    /// <summary>
    /// Tree node that carries its ConfigurationItem so a checked node maps straight back to its
    /// item. The node is named and labelled from the item's Name.
    /// </summary>
    public class ConfigurationTreeNode : TreeNode
    {
        private readonly ConfigurationItem configurationItem;

        public ConfigurationItem ConfigurationItem
        {
            get { return configurationItem; }
        }

        public ConfigurationTreeNode(ConfigurationItem configurationItem)
        {
            this.configurationItem = configurationItem;
            Name = "TreeNode_" + configurationItem.Name;
            Text = configurationItem.Name;
        }
    }
}
