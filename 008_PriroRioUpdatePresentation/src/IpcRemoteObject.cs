/*
 * Lets another process, through .NET Remoting, switch the running wizard to a page type; the
 * switch does not push, so Back cannot return to the replaced page.
 */
using System;
using System.Runtime.Remoting.Channels;
using StructureMap;


namespace PriroRio.UpdatePresentation
{
    public class IpcRemoteObject : MarshalByRefObject
    {
        public void ChangePage(Type page)
        {
            IUpdateServiceView updateServiceView = ObjectFactory.GetInstance<IUpdateServiceView>();
            updateServiceView.Presenter.ChangePage(page, false);
        }
    }
}
