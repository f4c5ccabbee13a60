// Stand-in of the framework's com.prideren.omne observer pair: only the members OmneChannel calls.
using System.Collections;

namespace com.prideren.omne
{
    public interface Observer
    {
        void update(Observable oObservable, object oArg);
    }

    public class Observable
    {
        private readonly ArrayList PRI_oObservers = new ArrayList();
        private bool PRI_bChanged;

        public void addObserver(Observer oObserver)
        {
            PRI_oObservers.Add(oObserver);
        }

        protected void setChanged()
        {
            PRI_bChanged = true;
        }

        /// <summary>Calls update on each observer only while changed, then clears the mark.</summary>
        public void notifyObservers(object oArg)
        {
            if (!PRI_bChanged)
                return;
            PRI_bChanged = false;
            foreach (Observer oObserver in (ArrayList)PRI_oObservers.Clone())
                oObserver.update(this, oArg);
        }
    }
}
