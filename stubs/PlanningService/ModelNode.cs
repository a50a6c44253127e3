// Stands in for the maker's planning service: one node of a tree in the served model (a level,
// an account or a dimension value).
namespace PlanningService
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A node of a level, account or dimension value tree, read from the model file.
    /// </summary>
    public sealed class ModelNode
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the code.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Gets the model element the node was read from, for its other attributes.
        /// </summary>
        public XElement Source { get; private set; }

        /// <summary>
        /// Gets the parent node, or null for a root.
        /// </summary>
        public ModelNode Parent { get; private set; }

        /// <summary>
        /// Gets the child nodes.
        /// </summary>
        public List<ModelNode> Children { get; } = new List<ModelNode>();

        /// <summary>
        /// Gets a value indicating whether the node has no children.
        /// </summary>
        public bool IsLeaf => this.Children.Count == 0;

        /// <summary>
        /// Reads the nodes named <paramref name="name"/> below <paramref name="container"/>, with their children.
        /// </summary>
        public static List<ModelNode> ReadTree(XElement container, string name, ModelNode parent = null)
        {
            var nodes = new List<ModelNode>();
            if (container == null)
            {
                return nodes;
            }

            foreach (XElement element in container.Elements(name))
            {
                var node = new ModelNode
                {
                    Id = (string)element.Attribute("id"),
                    Name = (string)element.Attribute("name"),
                    Code = (string)element.Attribute("code") ?? (string)element.Attribute("name"),
                    Source = element,
                    Parent = parent,
                };
                node.Children.AddRange(ReadTree(element, name, node));
                nodes.Add(node);
            }

            return nodes;
        }

        /// <summary>
        /// Gets an attribute of the model element, or the fallback when it is missing.
        /// </summary>
        public string Get(string attribute, string fallback = null)
        {
            return (string)this.Source.Attribute(attribute) ?? fallback;
        }

        /// <summary>
        /// Gets this node and all nodes below it, parents before children.
        /// </summary>
        public IEnumerable<ModelNode> SelfAndDescendants()
        {
            yield return this;
            foreach (ModelNode descendant in this.Children.SelectMany(c => c.SelfAndDescendants()))
            {
                yield return descendant;
            }
        }

        /// <summary>
        /// Finds the node with the id in the trees.
        /// </summary>
        public static ModelNode Find(IEnumerable<ModelNode> roots, string id)
        {
            return roots.SelectMany(r => r.SelfAndDescendants()).FirstOrDefault(n => n.Id == id);
        }
    }
}
