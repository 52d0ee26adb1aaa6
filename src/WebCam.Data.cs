/*
 * Declares the two subscription interfaces through which WebCam hands out captured frames.
 */
namespace Masslets {
  namespace ImageProcess {

    public interface PtrDataOutput {
      void AddSubscriber(ImageRefReadyEventHandler subs, bool bAdd);
    }
    public interface ImageDataOutput {
      void AddSubscriber(MassletDataReadyEventHandler subs, bool bAdd);
    }
  }  
}
