namespace Interfaces.KioskToDo
{
    /// <summary>
    /// Syncs the kiosk's to-do list with the server: LoadToDos fetches the new and changed tasks,
    /// SendToDosToServer reports the ones the engineer has done.
    /// </summary>
    public interface IToDoManager
    {
        void LoadToDos();

        void SendToDosToServer();
    }
}
