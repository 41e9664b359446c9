using UnityEngine;

/// <summary>
/// Fair ground (town plot 3): trains the farm's dogs. Each lesson costs the training cost of the
/// next level, needs the fair ground at that level, and starts the fair's cooldown.
/// </summary>
public class FairMenu : TownPlotMenu
{
	public GameObject dogCellPrefab;

	Dog _dog;

	protected override int PlotID { get { return 3; } }

	protected override long CooldownLeft()
	{
		return SecondsLeft(TownInfo.Instance.fairLastUsedTime, TownInfo.Instance.fairWaitTime);
	}

	protected override void FillTable()
	{
		_dog = null;
		foreach (GameObject dogObj in Game.Instance._dogs)
		{
			DogItemCell cell = AddCell(dogCellPrefab).GetComponent<DogItemCell>();
			cell.InitWithDog(dogObj.GetComponent<Dog>());
			cell._delegate = gameObject;
			cell.Deselect();
		}
	}

	public void Highlight(GameObject item)
	{
		if (_highlighted != null && _highlighted != item)
			_highlighted.GetComponent<DogItemCell>().Deselect();
		_highlighted = item;

		_dog = item.GetComponent<DogItemCell>()._dog;
		int cost = GameManager.Instance.GetDogTrainCostForLevel(_dog.trainingLevel + 1);
		descriptionLabel.text = cost < 0 ? _dog._name + " knows every trick"
			: "Teach " + _dog._name + " to " + Dog.NameForDogTrick((DogTricks)(_dog.trainingLevel + 1)) + " for " + cost + " coins";
	}

	/// <summary>
	/// Train button: teaches the selected dog its next trick.
	/// </summary>
	public void TrainButtonTapped()
	{
		if (_dog == null || IsClosed())
			return;

		int nextLevel = _dog.trainingLevel + 1;
		int cost = GameManager.Instance.GetDogTrainCostForLevel(nextLevel);
		if (cost < 0)
		{
			HUD.Instance.DisplayMessage(_dog._name + " knows every trick");
			return;
		}
		if (level < nextLevel)
		{
			HUD.Instance.DisplayMessage("Upgrade the fair ground to level " + nextLevel + " to teach this trick");
			return;
		}
		if (PlayerInfo.Instance.cash < cost)
		{
			HUD.Instance.ShowNotEnoughCoinsAlert(null);
			return;
		}

		PlayerInfo.Instance.AddCash(-cost);
		_dog.LevelUp();
		AudioManager.GetInstance().PlaySound("17_droppedSpecial");
		HUD.Instance.DisplayMessage(_dog._name + " learned to " + Dog.NameForDogTrick((DogTricks)_dog.trainingLevel) + "!");
		// Starts the cooldown and saves.
		TownInfo.Instance.UseFair();
		UpdateTable();
	}
}
