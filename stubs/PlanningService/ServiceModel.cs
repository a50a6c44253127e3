// Stands in for the maker's planning service: the whole served model (users and instances), loaded
// from the data file shipped beside the stand-in.
namespace PlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The users and planning instances the stand-in serves.
    /// </summary>
    public sealed class ServiceModel
    {
        /// <summary>
        /// Gets the users who can log in.
        /// </summary>
        public List<ModelNode> Users { get; private set; }

        /// <summary>
        /// Gets the planning instances.
        /// </summary>
        public List<ModelInstance> Instances { get; private set; }

        /// <summary>
        /// Gets the minutes a ticket stays valid without a call.
        /// </summary>
        public int SessionTimeoutMinutes { get; private set; }

        /// <summary>
        /// Loads the model file.
        /// </summary>
        public static ServiceModel Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            return new ServiceModel
            {
                SessionTimeoutMinutes = (int?)root.Attribute("sessionTimeout") ?? 60,
                Users = ModelNode.ReadTree(root.Element("users"), "user"),
                Instances = root.Elements("instance").Select(ModelInstance.Read).ToList(),
            };
        }

        /// <summary>
        /// Finds the user with the login and password, or null.
        /// </summary>
        public ModelNode FindUser(string login, string password)
        {
            return this.Users.FirstOrDefault(u =>
                string.Equals(u.Get("login"), login, StringComparison.OrdinalIgnoreCase)
                && u.Get("password") == password);
        }

        /// <summary>
        /// Gets the instances a user may use, in model order.
        /// </summary>
        public IEnumerable<ModelInstance> InstancesOf(ModelNode user)
        {
            string[] codes = user.Get("instances", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return this.Instances.Where(i => codes.Contains(i.Code));
        }
    }
}
