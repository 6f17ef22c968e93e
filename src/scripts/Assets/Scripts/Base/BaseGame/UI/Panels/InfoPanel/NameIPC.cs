/*
 * Lets the player read and rename the selected name owner through a text input. The shown text is
 * pulled from GetName on each new info panel selection, and when editing ends UpdateName writes
 * the value back and fires the NameChanged signal.
 */
using UnityEngine.UI;
using Zenject;
using TMPro;

/**
 * When unit in InfoPanel is selected,
 * it will show the name in an editable name input field
 */
using JetBrains.Annotations;

public class NameIPC : AbstractIPC
{
        private INameOwner nameOwner;
        [NotNull]
        [Inject]
        private KeyLockManager lockManager;

        [NotNull]
        [Inject]
        private Signal.NameChanged nameChanged;

        public override void Initialize(object o)
        {
                nameOwner = o as INameOwner;
        }

        public override void UpdateUI()
        {
                var inputField =  uiRepo.InputField(base.gameObject, localization.Get("Name"))
                    .UIInputFieldText(GetName, infoPanelNewSelection)
                    .UIInputFieldOnEndEdit(UpdateName)
                    .GetComponentNotNull<TMP_InputField>();
                // The created input field is passed to the lock manager right after it is built.
                lockManager.RegisterInputField(inputField);
        }

        private void UpdateName([NotNull] string newName)
        {
                nameOwner?.UpdateName(newName);
                // The signal fires even when nameOwner is null, so listeners hear of a rename that
                // stored nothing.
                nameChanged.Fire();
        }

        [NotNull]
        private string GetName()
        {
                return nameOwner != null ? nameOwner.GetName() : "?";
        }
}
