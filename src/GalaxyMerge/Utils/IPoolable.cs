namespace GalaxyMerge.Utils
{
    public interface IPoolable
    {
        bool IsBeingUsed();
        void PickFromPool();
        void Init();
        void Reset();
    }
}
