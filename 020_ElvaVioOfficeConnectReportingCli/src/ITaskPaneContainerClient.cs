using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Exposes all functionality needed for operating on task pane containers
    /// </summary>
    public interface ITaskPaneContainerClient<out T>
        where T : class
    {
        /// <summary>
        /// Checks if a container for the provided workbook has been created.
        /// </summary>
        /// <param name="containerIdentity">The workbook identifier</param>
        /// <returns>True if the container exists otherwise false</returns>
        bool Exists(Identity containerIdentity);

        /// <summary>
        /// Shows the task pane container control inside the container
        /// </summary>
        /// <param name="containerIdentity">The associated workbook identifier</param>
        void Show(Identity containerIdentity);

        /// <summary>
        /// Shows the task pane container control and optionally makes a determination about user experience persistence.
        /// </summary>
        void Show(Identity containerIdentity, bool persist);

        /// <summary>
        /// Hides the task pane container if its visible
        /// </summary>
        /// <param name="containerIdentity">The associated workbook identifier</param>
        void Hide(Identity containerIdentity);

        /// <summary>
        /// Hides the task pane container and optionally makes a determination about user experience persistence.
        /// </summary>
        void Hide(Identity containerIdentity, bool persist);

        /// <summary>
        /// Adds a container for the assoaciated workbook identifier.
        /// </summary>
        T AddTaskPane(Identity containerIdentity);

        /// <summary>
        /// Removes the container for the assoaciated workbook identifier.
        /// </summary>
        void RemoveTaskPane(Identity containerIdentity);

        /// <summary>
        /// Returns the view model instance for the specified workbook
        /// </summary>
        T GetViewModel(Identity containerIdentity);

        /// <summary>
        /// Removes all controls from the container and disposes the container and its workbook specific view model instance.
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// Tells whether the pane for this workbook is currently shown.
        /// </summary>
        bool IsVisible(Identity containerIdentity);
    }
}
