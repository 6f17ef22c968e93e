using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class LoadSceneSceneInstaller : MonoInstaller<MainMenuSceneInstaller>
{
	public override void InstallBindings()
	{
		GeneralDependencies.GeneralBindings(Container,
		    eventSystem:false,
		    audio:false,
		    loadingQueue:true,
		    camera:false);
		
		ExtInjection.SetActiveContainer(Container);
	}
}
