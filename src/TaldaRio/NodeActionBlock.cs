namespace TaldaRio
{
	/// <summary>Holds a NodeActionSequence at this step while Block is set, until Unblock() is called.</summary>
	public class NodeActionBlock : NodeAction
	{
		public bool Block { get; set; }

		public NodeActionBlock()
			: base(0f, null)
		{
		}

		public void Unblock()
		{
			Block = false;
		}

		public override void Update(float dt)
		{
			if (!Block)
			{
				base.Update(dt);
			}
		}

		protected override void PerformActionLogic()
		{
		}
	}
}
