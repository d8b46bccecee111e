namespace GalaxyMerge.Controllers
{
    /// <summary>
    /// Driven by GlobalController: Init once configs and assets are loaded, Prepare after every
    /// listener's Init, DoUpdate each frame, SaveProfile to write state into the profile nodes.
    /// </summary>
    public interface IGlobalControllerListener
    {
        void Init(GlobalController controller);
        void Prepare();
        void DoUpdate();
        void SaveProfile();
    }
}
