namespace PelvizaBaseControls { public static class Placeholder {} }
